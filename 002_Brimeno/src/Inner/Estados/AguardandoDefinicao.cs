/*
 * A connection state waits for an inner to identify itself. A data packet with 0xD8 at index 3
 * gives the inner's number, which is answered with 0x06. The inner is then registered in
 * Equipamento, by number or, for IP clients, under their IP, and its state becomes Pronto. One
 * instance serves every client.
 */
namespace Brimeno.Inner.Estados
{
    public class AguardandoDefinicao : EstadoClienteAbstract
    {
        //Singleton, pois só deve existir apenas um objeto da classe AguardandoDefinicao
        private static AguardandoDefinicao arguardando;
        public static AguardandoDefinicao getInstance()
        {
            if (arguardando == null)
                arguardando = new AguardandoDefinicao();

            return arguardando;
        }

        /// <summary>
        /// A packet counts as a ticket only when byte 3 is 0xE6, so it needs at least 4 bytes.
        /// </summary>
        public override bool VerificaBilhete(byte[] pacote, Brimeno.Inner.Comunicacao.InnerClient innerCliente)
        {
            if (pacote[3] == 0xE6)
            {
                return true;
            }
            return false;
        }

        public override bool ProcessarPacote(byte[] pacote, ref Brimeno.Inner.Comunicacao.InnerClient innerCliente, Inner.TiposResposta.TipoRespostaAbstract tipoResposta)
        {
            // The exact type is compared, so subclasses of TipoDados don't match, and the packet
            // needs at least 28 bytes.
            if ((tipoResposta.GetType() == typeof(Inner.TiposResposta.TipoDados)) && (pacote[3] == 0xD8))
            {
                // Bytes 26 and 27 form a 16-bit value that is multiplied by 100, then byte 5 plus
                // one is added: bytes 0, 2 and 4 give 2*100+5 = 205.
                innerCliente.NumeroInner = ((pacote[26] * 256) + pacote[27]) * 100 + (pacote[5] + 1); 
                innerCliente.SendResponse(innerCliente.NumeroInner, pacote[3], 0x06);

                FinalizarProcesso(innerCliente);

                return true;
            }

            return false;
        }

        #region Finalizar Processo de Conexão

        private void FinalizarProcesso(Brimeno.Inner.Comunicacao.InnerClient innerCliente)
        {
            if (!innerCliente.ComunicacaoIp)
            {
                DefinirInner(innerCliente);
            }
            else
            {
                DefinirInnerIP(innerCliente);
            }
        }

        /// <summary>
        /// AdicionarCliente must leave an entry for NumeroInner in getInstanceInners, whose state
        /// is set after the connected event.
        /// </summary>
        private void DefinirInner(Inner.Comunicacao.InnerClient innerCliente)
        {
            innerCliente.AdicionarCliente(innerCliente.NumeroInner);

            Inner.Comunicacao.Equipamento.getInstanceInnerInterface().RaiseConnected(System.Convert.ToInt32(innerCliente.NumeroInner),
                                                                                     innerCliente.Cliente.Client);

            Inner.Comunicacao.Equipamento.getInstanceInners()[innerCliente.NumeroInner].Estado = Pronto.getInstance();
        }

        /// <summary>
        /// Entries for the client's IP and for its number must already exist.
        /// </summary>
        private void DefinirInnerIP(Inner.Comunicacao.InnerClient innerCliente)
        {
            Inner.Comunicacao.Equipamento.getInstanceInnersIP()[innerCliente.Ip].InnerAtual.NumeroInner = innerCliente.NumeroInner;
            Inner.Comunicacao.Equipamento.getInstanceInnerInterfaceIP().RaiseConnected(innerCliente.Ip,
                                                                           innerCliente.Cliente.Client);

            Inner.Comunicacao.Equipamento.getInstanceInners()[innerCliente.NumeroInner].Estado = Pronto.getInstance();
        }

        #endregion
    }
}
