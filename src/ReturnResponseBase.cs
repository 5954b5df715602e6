/*
 * Holds a return code and an array of returned objects, which subclasses fill and callers read.
 */
namespace Norrorel.NetMessage
{
    public class ReturnResponseBase
    {
        protected sbyte returnCode;
        protected object[] returnObjArr;
        public sbyte ReturnCode { get { return returnCode; } }

        public object[] GetReturnObjArr()
        {
            return returnObjArr;
        }
    }
}
