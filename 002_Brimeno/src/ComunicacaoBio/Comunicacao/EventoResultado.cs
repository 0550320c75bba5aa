/*
 * Event that carries an inner's number together with a single result byte reported for that inner.
 */
namespace Brimeno.ComunicacaoBio.Comunicacao
{
    public class EventoResultado : EventoBio
    {
        byte resultado;
        public byte Resultado
        {
            get { return resultado; }
            set { resultado = value; }
        }

        /// <summary>
        /// Sets both values through their properties, so the event is complete once constructed.
        /// </summary>
        public EventoResultado(int numero, byte resultado)
        {
            this.NumeroInner = numero;
            this.Resultado = resultado;
        }
    }
}
