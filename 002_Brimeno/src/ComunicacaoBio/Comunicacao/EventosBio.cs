/*
 * Event payloads raised toward the application. EventoIncluirUsuario carries the inner number, the
 * reader's enrollment result byte and the card. EventoErro carries the inner number with an error
 * code, title and description. Both only store what their constructors receive, and the inner
 * number goes to NumeroInner of the EventoBio base.
 */
namespace Brimeno.ComunicacaoBio.Comunicacao
{
    public class EventoIncluirUsuario : EventoBio
    {
        private byte retorno;
        public byte Retorno
        {
            get { return retorno; }
            set { retorno = value; }
        }

        private string cartao;
        public string Cartao
        {
            get { return cartao; }
            set { cartao = value; }
        }

        public EventoIncluirUsuario(int numero, byte resposta, string usuario)
        {
            NumeroInner = numero;
            Retorno = resposta;
            Cartao = usuario;
        }
    }

    public class EventoErro : EventoBio
    {
        private int erro;

        public int Erro
        {
            get { return erro; }
            set { erro = value; }
        }
        private string titulo;

        public string Titulo
        {
            get { return titulo; }
            set { titulo = value; }
        }
        private string descricao;

        public string Descricao
        {
            get { return descricao; }
            set { descricao = value; }
        }

        public EventoErro(int numero, int erro, string titulo, string descricao)
        {
            NumeroInner = numero;
            Erro = erro;
            Titulo = titulo;
            Descricao = descricao;
        }
    }
}
