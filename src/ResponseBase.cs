/*
 * Tracks replies to requests sent over a Lidgren connection. Each ResponseBase takes a rising
 * request ID and adds itself to a shared static table when it is built. DispatchResponse reads
 * that ID from an incoming message, hands the rest of the message to Received, and drops the
 * entry. Callers wait through WaitUntilDone, a Unity coroutine that checks the return code each
 * frame until a reply arrives or the timeout sets TimeOut or Disconnected.
 * HandleOPRDisconnectError fails every pending entry that belongs to a dropped connection.
 */
using Lidgren.Network;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Norrorel.NetMessage
{
    /// <summary>
    /// Ok is zero and every other state is negative; NotDone marks a request that has had no answer
    /// yet.
    /// </summary>
    public enum OPRErrorCode : sbyte
    {
        Ok = 0, TimeOut = -3, ServerError = -1, NotDone = -2, Disconnected = -4
    }

    public class ResponseBase
    {
        /// <summary>
        /// Keyed by reqID and shared by all instances; a plain Dictionary is not thread-safe, so
        /// adds, lookups and removals must not run at the same time on several threads.
        /// </summary>
        private static Dictionary<int, ResponseBase> waitingResponseDic = new Dictionary<int, ResponseBase>();
        /// <summary>
        /// Interlocked.Increment makes the first ID int.MinValue + 1, and after int.MaxValue the
        /// counter wraps back to int.MinValue.
        /// </summary>
        private static int currentReqID = int.MinValue;

        private readonly NetConnection connection;
        private sbyte returnCode = (sbyte)OPRErrorCode.NotDone;
        public int reqID;
        /// <summary>
        /// Received expects each slot to hold the System.Type of one reply value and overwrites it
        /// with the deserialized value, in the same order.
        /// </summary>
        protected object[] retVal;
        protected System.Action succeedAction;
        protected System.IDisposable timeoutSchedule;

        private float m_timeOut = 5f;

        public bool IsDone
        {
            get { return returnCode != (sbyte)OPRErrorCode.NotDone; }
        }
        public bool IsSucceeded
        {
            get { return returnCode == (sbyte)OPRErrorCode.Ok; }
        }

        public sbyte ReturnCode
        {
            get { return returnCode; }
        }

        public ResponseBase(NetConnection conn)
        {
            this.reqID = Interlocked.Increment(ref currentReqID);
            this.connection = conn;
            this.m_timeOut = conn.Peer.Configuration.ConnectionTimeout + 1f; //더 길어야 한다, 맨날 disconnect도 안망보내고 사라져서 connection이랑 disconnected랑 같이 처리하게함
            // Add throws if the ID is already present, which can happen only if the counter wraps
            // while an old request is still waiting.
            waitingResponseDic.Add(reqID, this);
        }

        public static void DispatchResponse(NetIncomingMessage msg)
        {
            // The reply must begin with the request ID; the return code and the values that follow
            // are read by Received.
            int key = msg.ReadInt32();
            ResponseBase resp;
            if (waitingResponseDic.TryGetValue(key, out resp))
            {
                resp.Received(msg);
                // The entry is removed after the first reply, so a second reply with the same ID
                // is only logged.
                waitingResponseDic.Remove(key);
            }
            else
                NetDebug.Log("Couldn't find response maybe already timed out");
        }

        public void Received(NetIncomingMessage msg)
        {
            sbyte retCode = msg.ReadSByte();
            if (retCode == (sbyte)OPRErrorCode.Ok)
            {
                for (int i = 0; i < retVal.Length; i++)
                {
                    retVal[i] = NetSerializers.Deserialize(msg, (System.Type)retVal[i]);
                }
            }
            // Set after the values are filled, so IsDone becomes true only once retVal is
            // complete.
            returnCode = retCode;
            if (retCode == (sbyte)OPRErrorCode.Ok && succeedAction != null)
            {
                succeedAction();
            }
        }

        public void Errored(OPRErrorCode error)
        {
            returnCode = (sbyte)error;
        }


        public Coroutine WaitUntilDone(float timeOut = -1)
        {            
           return UnityCoroutine.Start(_WaitUntilDone(timeOut));
        }

        IEnumerator _WaitUntilDone(float forceTimeOut)
        {
            // A code of Ok or ServerError ends the wait at once; a TimedOut or Disconnected
            // response is reset to NotDone and waited on again.
            if (returnCode != (sbyte)OPRErrorCode.TimeOut && returnCode != (sbyte)OPRErrorCode.Disconnected && returnCode != (sbyte)OPRErrorCode.NotDone)
            {
                Debug.LogWarning("[WaitUntilDone] Already received returnCode : " + (OPRErrorCode)returnCode + " hash:" + GetHashCode());
                yield break;
            }

            returnCode = (sbyte)OPRErrorCode.NotDone;

            // Zero or negative means the default; for example, a ConnectionTimeout of 25 gives 26
            // seconds.
            float actualTimeout = forceTimeOut <= 0 ? m_timeOut : forceTimeOut;
            // realtimeSinceStartup ignores Time.timeScale, so the timeout still runs while the
            // game is paused.
            float startTime = Time.realtimeSinceStartup;
            while (!IsDone)
            {
                if (Time.realtimeSinceStartup > startTime + actualTimeout)
                {
                    // On TimeOut the entry stays in the table, so a late reply can still reach
                    // Received through DispatchResponse and overwrite the code.
                    if (connection.Status == NetConnectionStatus.Connected)
                    {
                        Errored(OPRErrorCode.TimeOut);
                        Debug.LogWarning("[WaitUntilDone] Timeout OCCURED! hash:" + GetHashCode()
                            + " forceTimeOut:" + forceTimeOut + " actualTimeout:" + actualTimeout);
                    }
                    else
                    {
                        Errored(OPRErrorCode.Disconnected);
                        Debug.LogWarning("[WaitUntilDone] Disconnected OCCURED! hash:" + GetHashCode()
                            + " forceTimeOut:" + forceTimeOut + " actualTimeout:" + actualTimeout);
                    }
                    break;
                }
                yield return null;
            }
        }

        public static void HandleOPRDisconnectError(NetConnection conn)
        {
            // Matches are collected first because removing from a Dictionary during foreach throws
            // InvalidOperationException.
            List<ResponseBase> delList = new List<ResponseBase>();

            foreach (KeyValuePair<int, ResponseBase> kv in waitingResponseDic)
            {
                if (kv.Value.connection == conn)
                {
                    delList.Add(kv.Value);
                }
            }

            for (int i = 0; i < delList.Count; i++)
            {
                delList[i].Errored(OPRErrorCode.Disconnected);
                waitingResponseDic.Remove(delList[i].reqID);
            }
        }
    }
}
