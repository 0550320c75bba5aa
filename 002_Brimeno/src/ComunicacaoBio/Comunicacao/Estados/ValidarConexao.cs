/*
 * Waits for a terminal to connect, checking on each pass, and raises error 16 whenever the wait
 * exceeds Maquina.TempoEspera seconds.
 */
using System;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class ValidarConexao : EstadoInner
    {
        private static ValidarConexao instance;

        public static ValidarConexao getInstance()
        {
            instance = instance ?? new ValidarConexao();

            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            // A terminal already connected leaves at once, as a new connection does (OnConnected).
            if (Maquina.getInstance().comunicacao.InnerInterface.Conectado(inner.Numero))
            {
                inner.AguardaComando = DateTime.Now;
                inner.EstadoAtual = ManterConexao.getInstance();
                InterfaceBio.getInstance().RaiseConectado(inner.Numero);
            }
            // After a successful connection AguardaComando has just been reset, so this check
            // fails on that pass. Math.Abs also counts a clock set backwards. For example,
            // TempoEspera 10 with 12 seconds elapsed raises the error. EstadoAtual stays
            // ValidarConexao, so the error repeats every 10 seconds until the terminal connects.
            if (Math.Abs(DateTime.Now.Subtract(inner.AguardaComando).TotalSeconds) > Maquina.getInstance().TempoEspera)
            {
                //reinicia o timeout
                inner.AguardaComando = DateTime.Now;

                InterfaceBio.getInstance().RaiseErro(inner.Numero, 16,
                    "O inner não respondeu em ", "Tempo espera " + Maquina.getInstance().TempoEspera + " segundos");
            }
        }
    }
}
