using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Comunicacao;


namespace Brimeno.ComunicacaoBio.Biometria.Requisicao
{
    public class CadastrarUsuarioLeitor : AbstractRequisicao
    {

        /// <summary>
        /// Tipo da requisição.
        /// </summary>
        public CadastrarUsuarioLeitor()
        {
            Tipo = 23;
        }

        public override byte[] GerarRequisicao(Biometria bio)
        {
            byte[] dados = bio.MontarRequisicao(Tipo);
            // The first data byte is the enrolment step (starting at the caller's dedo, 0 for a
            // new enrolment); the user follows from the next position.
            dados[bio.PosicaoInicial] = this.SolicitarTemplate;

            bio.MontarUsuario(ref dados, bio.PosicaoInicial + 1, Usuario);

            return dados;
        }

        public override void TratarRespostaRequisicao(Brimeno.ComunicacaoBio.Entidades.EquipamentoInner inner)
        {

            // The old Nitgen reader puts the result in byte 0; every other reader puts it in byte
            // 1.
            byte retorno = inner.Pacote[inner.biometria is Brimeno.ComunicacaoBio.Biometria.BiometriaNitgenAntiga ? 0 : 1];

            // A non-zero result means the reader has finished enrolment; zero means it is still
            // busy.
            if (retorno != 0)
            {
                RequisicaoRegistrarUsuarioSensor(inner, retorno);
            }
            else
            {
                if (inner.biometria.Requisitando)
                {
                    // The enrolment message is sent only once, and the flag is cleared right after
                    // so later zero replies go to the retry path.
                    inner.biometria.EnvioMensagemCadastro(inner);
                    inner.biometria.Requisitando = false;
                }
                else
                {
                    // Waits one second before asking again so the reader is not polled
                    // continuously.
                    System.Threading.Thread.Sleep(1000);
                    this.SolicitarNovamente(inner);
                }
            }
        }

        private byte RequisicaoRegistrarUsuarioSensor(Brimeno.ComunicacaoBio.Entidades.EquipamentoInner inner, byte resultado)
        {
            if (inner.biometria.FinalizaCadastro(resultado, inner.requisicao))
            {
                Utils.FinalizarMaquina(inner);
            }
            else
            {
                // 255 marks a successful step that FinalizaCadastro does not count as the last.
                resultado = 255;
            }
            // Clearing the packet stops the same reply from being handled a second time.
            inner.Pacote = null;
            if (inner.biometria is Brimeno.ComunicacaoBio.Biometria.BiometriaCama)
            {
                InterfaceBio.getInstance().RaiseRegistrarTemplate(inner.Numero, resultado);
            }
            else
            {
                if (resultado == 255)
                {
                    // For readers other than Cama, a step that is not the last is not reported; the
                    // same request goes out again carrying the next step in SolicitarTemplate.
                    inner.biometria.RequisitandoSensor = true;
                    inner.biometria.ResultadoCadastro = resultado;
                    inner.EstadoAtual = Brimeno.ComunicacaoBio.Comunicacao.Estados.EnviarRequisicao.getInstance();
                    inner.requisicao.SolicitarTemplate++;
                }
                else
                {
                    InterfaceBio.getInstance().RaiseRegistrarTemplate(inner.Numero, resultado);
                }
            }
            return resultado;
        }

        public override void TratarRespostaDireta(Brimeno.ComunicacaoBio.Entidades.EquipamentoInner inner)
        {
        }
    }
}
