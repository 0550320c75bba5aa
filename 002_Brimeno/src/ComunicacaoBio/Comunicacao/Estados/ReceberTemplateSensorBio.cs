/*
 * State that asks the device for data with command 0xDF and the size in
 * biometria.TamanhoPacoteReceber, then waits in Espera with TratarTemplateSensor next.
 */
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class ReceberTemplateSensorBio : EstadoInner
    {
        /// <summary>
        /// An instance field on the one shared instance, so every device uses the same command
        /// byte.
        /// </summary>
        byte comando = 0xDF;

        private static ReceberTemplateSensorBio instance;

        public static ReceberTemplateSensorBio getInstance()
        {
            instance = instance ?? new ReceberTemplateSensorBio();
            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            inner.EstadoAtual = Espera.getInstance();

            inner.ProximoEstado = TratarTemplateSensor.getInstance();
            inner.EstadoAnterior = this;
            ValidarRetorno(Maquina.getInstance().comunicacao.ReceberDados(inner.Numero, comando, inner.biometria.TamanhoPacoteReceber), inner,this);
        }
    }
}
