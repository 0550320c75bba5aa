/*
 * Event carrying one user's template, tagged with the equipment number and a response byte. All
 * values are set by the constructor, and the template arrives as a string array.
 */
namespace Brimeno.ComunicacaoBio.Comunicacao
{
    public class EventoTemplateUsuario : EventoBio
    {
        byte resposta;
        string[] template;
        string usuario;

        public byte Resposta
        {
            get { return resposta; }
            set { resposta = value; }
        }
        public string[] Template
        {
            get { return template; }
            set { template = value; }
        }
        public string Usuario
        {
            get { return usuario; }
            set { usuario = value; }
        }

        public EventoTemplateUsuario(int numero, byte resposta, string usuario, string[] Template)
        {
            this.NumeroInner = numero;
            this.Resposta = resposta;
            this.Usuario = usuario;
            // The constructor parameter Template shares its name with the property. The right-hand
            // side is therefore the argument.
            this.Template = Template;
        }
    }
}
