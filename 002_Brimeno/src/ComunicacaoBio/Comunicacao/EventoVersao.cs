/*
 * Event carrying a device number and a version string.
 */
namespace Brimeno.ComunicacaoBio.Comunicacao
{
    public class EventoVersao : EventoBio
    {
        public string Versao { get; set; }

        public EventoVersao(int numeroInner, string versao)
        {
            this.NumeroInner = numeroInner;
            this.Versao = versao;
        }
    }
}
