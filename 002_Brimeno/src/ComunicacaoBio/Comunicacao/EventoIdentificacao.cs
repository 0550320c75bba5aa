/*
 * Holds one identification event: an inherited number plus a response byte and a card string, all
 * set by the constructor and left writable through plain properties.
 */
using System;

namespace Brimeno.ComunicacaoBio.Comunicacao
{
    public class EventoIdentificacao : EventoBio
    {
        private byte resposta;
        private String cartao;

        public byte Resposta
        {
            get
            {
                return resposta;
            }
            set
            {
                resposta = value;
            }
        }

        public String Cartao
        {
            get
            {
                return cartao;
            }
            set
            {
                cartao = value;
            }
        }

        public EventoIdentificacao(int numero, byte resposta, String cartao)
        {
            // The number is stored in the inherited NumeroInner, and no value is range-checked or
            // null-checked here.
            this.NumeroInner = numero;
            this.Resposta = resposta;
            this.Cartao = cartao;
        }
    }
}
