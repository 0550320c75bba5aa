using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Brimeno.ComunicacaoBio.Biometria;
using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
	/// <summary>
	/// Handles the reply that carries the terminal's list of users without fingerprints and hands
	/// it to the client as a COM event.
	/// </summary>
	public class TratarListaUsuariosSemDigital : EstadoInner
	{
		static TratarListaUsuariosSemDigital instance;

		public static TratarListaUsuariosSemDigital getInstance()
		{
			if (instance == null)
				instance = new TratarListaUsuariosSemDigital();
			return instance;
		}
		
		/// <summary>
		/// Raises the event first, then ends the job (FinalizarMaquina) and queues this terminal for
		/// removal; if parsing throws, neither step runs and error code 11 is raised instead.
		/// </summary>
		public override void Processar(EquipamentoInner inner){
			try{
				InterfaceBio.getInstance().RaiseRetornoListaUsuariosSemDigital(
					inner.Numero, 
					ListaUsuariosInner(inner)					
					);
				Utils.FinalizarMaquina(inner);
				Maquina.getInstance().InnerRemover.Add(inner.Numero);
			}catch(Exception e){
				InterfaceBio.getInstance().RaiseErro(inner.Numero, 11, "Erro ao tratar lista de usuário sem digital ", e.Message);
			}
		}
		
		
		/// <summary>
		/// Cuts the packet into fixed-size BCD fields, two digits per byte, so 8 digits take 4
		/// bytes, zero pairs kept and leading zeros dropped. The loop stops after an empty user (a
		/// slot of 0xFF or zeros) or when the packet runs out; that empty entry is not added.
		/// </summary>
		List<String> ListaUsuariosInner(EquipamentoInner inner){
			String usuario = "";
			List<String> lista = new List<String>();
			byte[] pacote = inner.Pacote;
			
			do{
				usuario = BitConverter.ToString( DeslocaArrayBytes(ref pacote, inner.biometria.UsuariosSemDigital.QuantidadeDigitos / 2) ).Replace("-", "");
              	// Splitting on non-digits and joining keeps only the digits of the decoded value.
              	usuario = String.Join("", Regex.Split( usuario, @"[^\d]")).TrimStart('0'); 
				if (usuario != "")
					lista.Add(usuario);
			}while(usuario != "" && pacote.Count() > 0);
			
			return lista;
		}
	}
}
