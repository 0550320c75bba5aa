/*
 * Handles the waiting state of an inner. Each pass resets its send-attempt counter. Once the time
 * since its AguardaComando mark exceeds the machine's TempoEspera in seconds, it restamps the mark
 * and raises error 7. In online mode it also clears the machine's Executando flag.
 */
using System;
using Brimeno.ComunicacaoBio.Biometria;
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Biometria.Requisicao;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class Espera : EstadoInner
    {
        static Espera instance;

        /// <summary>
        /// Creates the shared instance on the first call and returns that same object afterwards.
        /// </summary>
        public static Espera getInstance()
        {
            instance = instance == null ? new Espera() : instance;

            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            TratarEspera(inner);
        }

        private static void TratarEspera(EquipamentoInner inner)
        {
            inner.TentativasEnvioComando = 0;

            // Math.Abs also counts a clock moved backwards. Example: with TempoEspera 10, a mark
            // set 12 seconds ago gives 12 > 10 and fires.
            if (Math.Abs(DateTime.Now.Subtract(inner.AguardaComando).TotalSeconds) > Maquina.getInstance().TempoEspera)
            {
                // Restamping here means the error fires at most once per TempoEspera interval, not
                // on every pass.
                inner.AguardaComando = DateTime.Now;
                InterfaceBio.getInstance().RaiseErro(inner.Numero, 7, "O inner não respondeu em ", "Tempo espera " + Maquina.getInstance().TempoEspera + " segundos");
                if (Maquina.getInstance().ModoOnline)
                {
                    Maquina.getInstance().Executando = false;
                }
            }
        }
    }
}
