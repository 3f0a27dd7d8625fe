using System;

namespace PrinoVex.VHDXStorage
{
    public class PossiblyCorruptFileException : Exception
    {
        int f_intErrorCode = -1;
        public int ErrorCode
        {
            get { return f_intErrorCode; }
            set { throw new NotImplementedException("Operation Not Supported"); }
        }

        public PossiblyCorruptFileException(string p_Message, int f_intErrorCode):base(p_Message)
        {
            this.f_intErrorCode = f_intErrorCode;
        }
    }
}
