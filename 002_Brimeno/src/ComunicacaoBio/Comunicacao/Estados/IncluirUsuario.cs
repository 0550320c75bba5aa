/*
 * Singleton state that sends a user's template for enrollment. It makes sure the reader object
 * exists and picks command 121 for an emulated reader or 131 otherwise. It lets the reader object
 * set the follow-up state and sends the payload that MontarTemplateEnvio builds from
 * inner.requisicao. Any exception returns the inner to ManterConexao and raises
 * ErroIncluirUsuario.
 */
using System;
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Comunicacao;


namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{  
    public class IncluirUsuario : EstadoInner
    {
        private static IncluirUsuario instance;

        public static IncluirUsuario getInstance()
        {
            instance = instance ?? new IncluirUsuario();
            return instance;
        }
        
        public override void Processar(EquipamentoInner inner)
        {
            try
            {
                // Unlike EnviarRequisicao, there is no firmware check here; a failed lookup or
                // initialisation ends in the catch below.
                if (inner.biometria == null)
                {
                    inner.biometria = inner.objeto[inner.VersaoFirmware.ToString() + inner.Biometrico + inner.TipoBiometria];
                    inner.biometria.Inicializar();
                }
                DefinirComando(inner);
               
                byte data = 0;
                // Espera is set before DefinirEstadoInner, so any state the reader object sets is
                // not overwritten here.
                inner.EstadoAtual = Espera.getInstance();

                inner.biometria.DefinirEstadoInner(inner);
                inner.EstadoAnterior = this;
                // AguardaRequisicao starts the timeout that SolicitarNovamente checks.
                inner.AguardaRequisicao = DateTime.Now;
                inner.TempoSolicitarRespostaBio = DateTime.Now;
                ValidarRetorno(Maquina.getInstance().comunicacao.EnviarDados(inner.Numero, inner.biometria.Comando,
                    inner.biometria.MontarTemplateEnvio(inner.requisicao), data), inner, this);
            }
            catch (Exception ex)
            {
                inner.EstadoAtual = ManterConexao.getInstance();
                InterfaceBio.getInstance().RaiseErro(inner.Numero, Brimeno.Inner.ComunicacaoBio.Entidades.ErrosComunicacaoBio.ErroIncluirUsuario, "Erro ao incluir usuário ", ex.Message);
            }
        }
        
        private static void DefinirComando(Entidades.EquipamentoInner inner)
        {
            if (inner.biometria.Emulado == true)
            {
                inner.biometria.Comando = 121;
            }
            else
            {
                inner.biometria.Comando = 131;
            }
        }        
    }   
}
