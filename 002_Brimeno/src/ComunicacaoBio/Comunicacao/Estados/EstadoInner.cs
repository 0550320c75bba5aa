/*
 * Base of the inner's state machine. Each state implements Processar for one EquipamentoInner, and
 * the shared helpers handle send results, cut fields off reply buffers and close user listings.
 * States obtained through getInstance are single shared objects, so retorno and
 * requisicaoBioAntiga are shared by every inner that state processes.
 */
using System;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
	public abstract class EstadoInner
	{	
		#region Variaveis de controle
		
			private bool retornoComando;
            private Biometria.Requisicao.ModeloBio modeloBioAntigo;
		#endregion

		#region Export e Import
			public bool retorno
			{
				get { return retornoComando; }
				set { retornoComando = value; }
			}

            public Biometria.Requisicao.ModeloBio requisicaoBioAntiga
            {
                get { return modeloBioAntigo; }
                set { modeloBioAntigo = value; }
            }
		#endregion

		#region Metodos
			public abstract void Processar(Entidades.EquipamentoInner inner);

			public void ValidarRetorno(bool retorno, Entidades.EquipamentoInner inner, EstadoInner estadoInner)
			{
				inner.AguardaComando = DateTime.Now;
				// Up to 16 consecutive failures wait 1.5 s and set EstadoAtual back to the given
				// state so it resends. From the 17th, firmware below 4 retries after 1 s, while
				// newer firmware raises ErroValidarRetorno without resetting the state. Both then
				// wait another 0.5 s.
				if (!retorno)
				{
					inner.TentativasEnvioComando++;
                    if (inner.TentativasEnvioComando > 16)
                    {
                        if (inner.VersaoFirmware < 4)
                        {
                            System.Threading.Thread.Sleep(1000);
                            inner.EstadoAtual = estadoInner;
                        }
                        else
                        {
                            InterfaceBio.getInstance().RaiseErro(inner.Numero, Brimeno.Inner.ComunicacaoBio.Entidades.ErrosComunicacaoBio.ErroValidarRetorno, "O inner não respondeu em 15 tentativas", "");
                        }
                        System.Threading.Thread.Sleep(500);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1500);
                        inner.EstadoAtual = estadoInner;
                    }
				}
				else
				{
					// Only a successful send resets the counter, so each further failure past 16
					// raises the error again.
					inner.TentativasEnvioComando = 0;
				}
			}

			/// <summary>
			/// Splits the first deslocamento bytes off array: for [1,2,3,4] and 1 it returns [1]
			/// and leaves array as [2,3,4]. If deslocamento exceeds the length or is negative, an
			/// exception is thrown before the assignment, so array stays unchanged and null is
			/// returned.
			/// </summary>
			public byte[] DeslocaArrayBytes(ref byte[] array, int deslocamento)
			{
				try
				{
					byte[] retorno = new byte[deslocamento];
					Array.Copy(array, retorno, retorno.Length);
					byte[] novoarray = new byte[array.Length - deslocamento];
					Array.Copy(array, deslocamento, novoarray, 0, array.Length - deslocamento);
					array = novoarray;					
					return retorno;
				}
				catch (Exception)
				{
					return null;
				}
			}

            /// <summary>
            /// Same split, but the taken bytes are reversed so big-endian numbers can be read with
            /// BitConverter. [0x01,0x2C,0x05] with 2 returns [0x2C,0x01] and leaves [0x05]. On
            /// failure it returns an empty array.
            /// </summary>
            public byte[] DeslocaArrayBytesNumeros(ref byte[] array, int deslocamento)
            {
                try
                {
                    byte[] retorno = new byte[deslocamento];
                    Array.Copy(array, retorno, retorno.Length);
                    Array.Reverse(retorno);
                    byte[] novoarray = new byte[array.Length - deslocamento];
                    Array.Copy(array, deslocamento, novoarray, 0, array.Length - deslocamento);
                    array = novoarray;
                    return retorno;
                }
                catch (Exception)
                {
                    return new byte[0];
                }
            }

			public void FinalizarListaUsuarios(Entidades.EquipamentoInner inner)
			{
				inner.EstadoAtual = ManterConexao.getInstance();
				InterfaceBio.getInstance().RaiseListarUsuarios(inner.Numero, inner.biometria.ListaUsuarios, true);
				// Cleared after the event so the next listing starts from an empty list.
				inner.biometria.ListaUsuarios.Clear();
			}

            protected void VerificaRequisicaoAntiga()
            {
                // Creates the previous-model request once per state object and reuses it
                // afterwards.
                if (requisicaoBioAntiga == null)
                {
                    requisicaoBioAntiga = new Biometria.Requisicao.ModeloBio();
                }
            }
		#endregion
	}
}
