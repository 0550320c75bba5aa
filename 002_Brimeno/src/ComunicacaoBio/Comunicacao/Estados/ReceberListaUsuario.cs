/*
 * Asks one device for the next packet of the user list. It uses the fixed command 0xDE and the
 * length TamanhoPacoteReceber, which ListaUsuariosAsc set from the previous reply, then waits and
 * hands the data to TratarListaUsuarios.
 */
using System;
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Comunicacao;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    class ReceberListaUsuario : EstadoInner
    {
        private byte comando = Convert.ToByte(0xDE);
        private static ReceberListaUsuario instance;
        public static ReceberListaUsuario getInstance()
        {
            instance = instance ?? new ReceberListaUsuario();
            return instance;
        }
      

        public override void Processar(EquipamentoInner inner)
        {
            inner.EstadoAtual = Espera.getInstance();
            inner.ProximoEstado = TratarListaUsuarios.getInstance();
            inner.EstadoAnterior = this;

            this.ValidarRetorno(Maquina.getInstance().comunicacao.ReceberDados(inner.Numero, comando, inner.biometria.TamanhoPacoteReceber), inner, this);
        }
    }
}
