/*
 * Event holding a device number and a command byte, both filled by the constructor; Comando
 * remains settable afterwards.
 */
namespace Brimeno.Inner.Interface
{
    public class TimeoutInner : Evento 
    {
        private byte comando;

        public byte Comando
        {
            get { return comando; }
            set { comando = value; }
        }

        public TimeoutInner(int numeroInner, byte comando)
        {
            this.NumeroInner = numeroInner;
            this.Comando = comando;
        }
    }
}
