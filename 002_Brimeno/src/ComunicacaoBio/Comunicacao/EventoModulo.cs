/*
 * Event payload that ModeloBio raises through RaiseModulo, carrying the inner number, the model
 * text read from the reply and the nonzero result byte.
 */
using Brimeno.ComunicacaoBio.Comunicacao;

namespace Brimeno.ComunicacaoBio.Comunicacao
{
    public class EventoModulo : EventoBio
    {
        private string modulo;
        private byte res;

        public string Modulo
        {
            get { return modulo; }
            set { modulo = value; }
        }

        public byte resultado
        {
            get { return res; }
            set { res = value; }
        }


        /// <summary>
        /// Sets the inherited NumeroInner together with the model and result.
        /// </summary>
        public EventoModulo(int numero, string modulo, byte resultado)
        {
            this.NumeroInner = numero;
            this.Modulo = modulo;
            this.resultado = resultado;
        }
    }
}
