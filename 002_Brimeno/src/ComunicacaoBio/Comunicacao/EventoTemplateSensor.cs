/*
 * Event payload for a sensor template: the Inner number, a response byte and the template bytes,
 * all set in the constructor. The array is kept by reference, not copied.
 */
namespace Brimeno.ComunicacaoBio.Comunicacao
{
    public class EventoTemplateSensor:EventoBio
    {
        byte resposta;
        public byte Resposta
        {
            get { return resposta; }
            set { resposta = value; }
        }

        byte[] template;
        public byte[] Template
        {
            get { return template; }
            set { template = value; }
        }

        public EventoTemplateSensor(int numero, byte resposta, byte[] Template)
        {
            this.NumeroInner = numero;
            this.Resposta = resposta;
            this.Template = Template;
        }
    }
}
