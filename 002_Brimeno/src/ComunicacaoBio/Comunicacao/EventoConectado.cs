/*
 * Event raised for a connected inner, carrying only that inner's number.
 */
namespace Brimeno.ComunicacaoBio.Comunicacao
{
    public class EventoConectado : EventoBio
    {

        public EventoConectado(int numeroInner)
        {
            this.NumeroInner = numeroInner;
        }
    }
}
