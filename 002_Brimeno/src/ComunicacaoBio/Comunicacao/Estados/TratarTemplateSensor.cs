/*
 * Singleton state that delivers a sensor template. Once the inner holds a non-empty packet, it
 * returns the inner to ManterConexao and raises the template-sensor event with result 0x01 and the
 * raw packet. A null or empty packet leaves the state as it is.
 */
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class TratarTemplateSensor : EstadoInner
    {
        private static TratarTemplateSensor instance;

        public static TratarTemplateSensor getInstance()
        {
            if (instance == null)
            {
                instance = new TratarTemplateSensor();
            }

            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            if (inner.Pacote != null && inner.Pacote.Length > 0)
            {
                inner.EstadoAtual = ManterConexao.getInstance();
                InterfaceBio.getInstance().RaiseTemplateSensor(inner.Numero, 0x01, inner.Pacote);
            }
        }
    }
}
