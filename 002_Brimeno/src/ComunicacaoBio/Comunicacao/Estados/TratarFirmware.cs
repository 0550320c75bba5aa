/*
 * A shared state runs on a firmware reply. It sets requisicaoBioAntiga to a new ModeloBio and
 * moves the inner to EnviarRequisicao. If that throws, GerarErro returns the inner to
 * ManterConexao and raises ErroTratarFirmware with its message.
 */
#region

using System;
using Brimeno.ComunicacaoBio.Biometria.Requisicao;
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.Inner.ComunicacaoBio.Entidades;

#endregion

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class TratarFirmware : EstadoInner
    {
        private static TratarFirmware instance;
        public static TratarFirmware getInstance()
        {
            instance = instance ?? new TratarFirmware();
            return instance;
        }
        public TratarFirmware()
        {
        }
        public override void Processar(EquipamentoInner inner)
        {
            byte versaoCriptoFirmware = inner.Pacote[3];
            byte versaoCriptoFirmwareFingerZip = inner.Pacote[6];
            byte versaobioFirmware = inner.Pacote[7];

            try
            {
                requisicaoBioAntiga = new ModeloBio();
                inner.EstadoAtual = EnviarRequisicao.getInstance();
            }
            catch (Exception)
            {
                GerarErro(inner);
            }
        }
        /// <summary>
        /// The inner goes back to ManterConexao before the error is raised, so the machine loop
        /// doesn't run this state again; the last argument is an empty detail string.
        /// </summary>
        private void GerarErro(EquipamentoInner inner)
        {
            inner.EstadoAtual = ManterConexao.getInstance();
            InterfaceBio.getInstance().RaiseErro(inner.Numero, ErrosComunicacaoBio.ErroTratarFirmware, ErrosComunicacaoBio.MsgErroTratarFirmware, "");
        }
    }
}
