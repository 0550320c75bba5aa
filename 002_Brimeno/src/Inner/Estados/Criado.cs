/*
 * A client state that treats a packet as a ticket only when byte 3 is 0xE6, and that always
 * returns false from ProcessarPacote. Packets shorter than four bytes throw
 * IndexOutOfRangeException in VerificaBilhete.
 */
using Brimeno.Inner.Comunicacao;
using Brimeno.Inner.Bilhetes;
using Brimeno.Inner.TiposResposta;

namespace Brimeno.Inner.Estados
{
    public class Criado : EstadoClienteAbstract
    {

        #region Singleton

        private static Criado estCriado;

        /// <summary>
        /// A single shared instance, created on first use; it has no per-client fields.
        /// </summary>
        public static Criado getInstance()
        {
            if (estCriado == null)
            {
                estCriado = new Criado();
            }
            return estCriado;
        }
        #endregion

        public override bool VerificaBilhete(byte[] pacote, InnerClient innerCliente)
        {
            if (pacote[3] == 0xE6)
            {
                return true;
            }

            return false;
        }

        public override bool ProcessarPacote(byte[] pacote, ref InnerClient innerCliente, TipoRespostaAbstract tipoResposta)
        {
            return false;
        }
    }
}
