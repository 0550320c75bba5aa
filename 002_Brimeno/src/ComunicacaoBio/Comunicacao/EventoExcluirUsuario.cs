/*
 * Carries the outcome of deleting a user: the terminal number, the status byte and the user, the
 * same three values TratarRespostaBilhete passes to RaiseExcluirUsuario.
 */
namespace Brimeno.ComunicacaoBio.Comunicacao
{
    public class EventoExcluirUsuario : EventoBio
    {
        #region Propriedades

        public byte Resposta { get; set; }

        public string Usuario { get; set; }

        #endregion

        public EventoExcluirUsuario(int numero, byte resposta, string usuario)
        {
            NumeroInner = numero;
            Resposta = resposta;
            Usuario = usuario;
        }
    }
}
