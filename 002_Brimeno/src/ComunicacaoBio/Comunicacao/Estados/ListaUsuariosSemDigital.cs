using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Biometria.Usuarios;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class ListaUsuariosSemDigital : EstadoInner
    {
        private static ListaUsuariosSemDigital instance;

        public static ListaUsuariosSemDigital getInstance()
        {
            instance = instance ?? new ListaUsuariosSemDigital();
            return instance;
        }

        /// <summary>
        /// Sends the list of users without fingerprints and then moves on to finishing the process.
        /// </summary>
        public override void Processar(EquipamentoInner inner)
        {
            const byte posicao = 0;

            inner.EstadoAtual = Espera.getInstance();
            inner.ProximoEstado = FinalizarProcesso.getInstance();
            inner.EstadoAnterior = this;

            this.ValidarRetorno(Maquina.getInstance().comunicacao.EnviarDados(inner.Numero, inner.biometria.UsuariosSemDigital.Comando, inner.biometria.UsuariosSemDigital.PacoteUsuarios(), posicao), inner, this);
        }
    }
}
