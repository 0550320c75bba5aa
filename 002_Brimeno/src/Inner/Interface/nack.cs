/*
 * Event arguments that add a command byte to the inner's number; the constructor leaves Pacote
 * unset.
 */
namespace Brimeno.Inner.Interface
{
    public class Nack : Evento
    {
        private byte comando;

		public byte Comando
		{
			get { return comando; }
			set { comando = value; }
		}

		public Nack(int numeroInner, byte comando)
        {
            this.NumeroInner = numeroInner;
			this.comando = comando;
        }
    }
}
