/*
 * Plain record of one online ticket: the Inner number, the raw ticket bytes and a read flag.
 * Unlike RegistrosOffLine, it keeps no pointer addresses.
 */
namespace Brimeno.Inner.Interface
{
    public class RegistrosOnLine
    {
        int numeroInner;
        public int NumeroInner
        {
            get { return numeroInner; }
            set { numeroInner = value; }
        }

        byte[] bilheteOnLine;
        public byte[] BilheteOnLine
        {
            get { return bilheteOnLine; }
            set { bilheteOnLine = value; }
        }

        bool lido;
        public bool Lido
        {
            get { return lido; }
            set { lido = value; }
        }
    }
}
