/*
 * Keep-alive state. When more than 40 seconds lie between now and inner.AguardaComando, it sends
 * command 10 to the inner and restarts the timer from the current time.
 */
using System;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class ManterConexao : EstadoInner
    {
        private static ManterConexao instance = null;
        public static ManterConexao getInstance()
        {
            if (instance == null)
            {
                instance = new ManterConexao();
            }
            return instance;
        }
        public override void Processar(EquipamentoInner inner)
        {
            // Reset to 40 on every pass, so any other value set elsewhere is overwritten here.
            inner.TempoManterConexao = 40;
            DateTime tempoAtual = DateTime.Now;
            TimeSpan diferenca = inner.AguardaComando.Subtract(tempoAtual);
            byte comando;

            // Math.Abs makes the check hold whether AguardaComando lies in the past or the future.
            if (Math.Abs(diferenca.TotalSeconds) > inner.TempoManterConexao)
            {
                comando = 10;
                ValidarRetorno(Maquina.getInstance().comunicacao.EnviarDados(inner.Numero, comando), inner, this);
                inner.AguardaComando = DateTime.Now;
            }
        }
    }
}
