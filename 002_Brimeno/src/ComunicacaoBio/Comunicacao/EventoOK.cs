/*
 * Event carrying only a device number and a command byte.
 */
namespace Brimeno.ComunicacaoBio.Comunicacao
{
    public class EventoOK : EventoBio
    {
        public byte Comando { get; set; }

        public EventoOK(int numero, byte comando )
        {
            this.NumeroInner = numero;
            this.Comando = comando;
        }
    }
}
