/*
 * Exception that carries an integer error code alongside its message; the code is fixed when the
 * exception is constructed.
 */
using System;

namespace PrinoVex.VHDXStorage
{
    public class PossiblyCorruptFileException : Exception
    {
        int m_intErrorCode = -1;
        public int ErrorCode
        {
            get { return m_intErrorCode; }
            // Assigning always throws, so the code passed to the constructor cannot be changed
            // afterwards.
            set { throw new NotImplementedException("Operation Not Supported"); }
        }

        public PossiblyCorruptFileException(string p_Message, int p_intErrorCode):base(p_Message)
        {
            this.m_intErrorCode = p_intErrorCode;
        }
    }
}
