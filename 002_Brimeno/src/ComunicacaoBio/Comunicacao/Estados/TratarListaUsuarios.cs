/*
 * Unpacks one received packet of the registered-user list into biometria.ListaUsuarios and decides
 * whether another packet must be requested. The packet starts with two 16-bit values read in host
 * byte order: a record count and a record width. Records are then taken one width at a time and
 * decoded as ASCII for ListaUsuariosCadastradosASC, or otherwise through BCDToDecSub. While
 * PacoteSolicitado has not passed UltimoPacoteLista, the partial list is raised and cleared and
 * EnviarRequisicao runs next; otherwise FinalizarListaUsuarios closes the listing.
 */
using System;
using System.Collections.Generic;
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Enumeradores;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class TratarListaUsuarios : EstadoInner
    {
        private static TratarListaUsuarios instance;

        public static TratarListaUsuarios getInstance()
        {
            instance = instance ?? new TratarListaUsuarios();

            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            try
            {
                List<String> usuarios = new List<String>();

                if (inner.TipoRequisicao == RequisicaoBiometrica.ListaUsuariosCadastradosASC)
                {
                    ListaAsc(inner);
                }
                else
                {
                    ListaBCD(inner);
                }

                // TratarRespostaBilhete increments PacoteSolicitado before this packet is read.
                // With UltimoPacoteLista at 3, a value of 2 here raises this part and loops, while
                // 4 ends the listing.
                if (inner.biometria.PacoteSolicitado <= inner.biometria.UltimoPacoteLista)
                {
                    // The false argument marks the list as partial; clearing it afterwards means
                    // each event carries only this packet's users.
                    InterfaceBio.getInstance().RaiseListarUsuarios(inner.Numero, inner.biometria.ListaUsuarios, false);
                    inner.biometria.ListaUsuarios.Clear();
                    inner.EstadoAtual = EnviarRequisicao.getInstance();
                }
                else
                {
                    FinalizarListaUsuarios(inner);
                }
            }
            catch (Exception ex)
            {
                Utils.FinalizarMaquina(inner);
                InterfaceBio.getInstance().RaiseErro(inner.Numero, Brimeno.Inner.ComunicacaoBio.Entidades.ErrosComunicacaoBio.ErroTratarRespostaRequisicaoPF, "Erro ao tratar lista de usuários ", ex.Message);
            }
        }

        private void ListaAsc(EquipamentoInner inner)
        {
            byte[] dados = inner.Pacote;

            int tamanho = BitConverter.ToInt16(DeslocaArrayBytesNumeros(ref dados, 2), 0);
            int posicao = BitConverter.ToInt16(DeslocaArrayBytesNumeros(ref dados, 2), 0);

            // dados is passed by ref and may be replaced by each call. The loop stops after
            // tamanho records, when the width is not positive, or when fewer bytes than one width
            // remain.
            for (int a = 0; a < tamanho && posicao > 0 && dados != null && dados.Length >= posicao; a++)
            {
                string userDef = System.Text.Encoding.ASCII.GetString(DeslocaArrayBytes(ref dados, posicao)).Replace("\0", "");
                // NUL padding and leading zeros are dropped, so ASCII 000123 followed by NULs
                // becomes 123; an id already in the list is not added again.
                userDef = userDef.TrimStart('0');

                if (!inner.biometria.ListaUsuarios.Contains(userDef))
                    inner.biometria.ListaUsuarios.Add(userDef);
            }
            // Whatever remains of dados replaces the packet.
            inner.Pacote = dados;
        }

        private void ListaBCD(EquipamentoInner inner)
        {
            byte[] dados = inner.Pacote;

            int tamanho = BitConverter.ToInt16(DeslocaArrayBytesNumeros(ref dados, 2), 0);
            int posicao = BitConverter.ToInt16(DeslocaArrayBytesNumeros(ref dados, 2), 0);

            for (int a = 0; a < tamanho && posicao > 0 && dados != null && dados.Length >= posicao; a++)
            {
                string userDef = inner.biometria.BCDToDecSub(DeslocaArrayBytes(ref dados, posicao), -1);

                // BCD records are added without the duplicate check that ListaAsc makes.
                inner.biometria.ListaUsuarios.Add(userDef);
            }
            inner.Pacote = dados;
        }
    }
}
