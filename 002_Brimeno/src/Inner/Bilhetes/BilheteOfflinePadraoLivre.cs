/*
 * Handles one kind of offline ticket packet: it cuts the 24-byte ticket out of the packet, raises
 * a ticket event on the number-addressed or IP-addressed interface, and sends an ACK only when a
 * handler asks for it. Any exception along that path, including one thrown by a handler, is logged
 * and makes Verificar return false.
 */
using System;
using Brimeno.Inner.Comunicacao;

namespace Brimeno.Inner.Bilhetes
{
	public class BilheteOfflinePadraoLivre : BilhetesAbstract
	{
		static BilheteOfflinePadraoLivre item;
		
		public static BilheteOfflinePadraoLivre getInstance()
		{
			if (item == null)
			{
				item = new BilheteOfflinePadraoLivre();
			}
			return item;
		}
		
		public override bool Verificar(byte[] pacote, InnerClient innerAtual)
		{
			try{
				byte[] bilhete = new byte[24];
				// The packet needs at least 29 bytes (offset 5 plus 24); a shorter one throws,
				// which the catch turns into false.
				Array.Copy(pacote, 5, bilhete, 0, 24);
				VerificarConformeComunicacao(pacote, innerAtual, bilhete);
				return true;
			}catch(Exception ex){
				// Errors are only logged; the terminal gets no ACK and the caller sees false.
				Utils.GravarErros(ex);
				return false;
			}
		}
				
		void VerificarConformeComunicacao(byte[] pacote, InnerClient innerAtual, byte[] bilhete){
			// ComunicacaoIp picks which interface raises the event and whether the reply is
			// addressed by IP or by terminal number.
			if( innerAtual.ComunicacaoIp ){
				VerificarComunicacaoIp(pacote, innerAtual, bilhete);
			}else{
				VerificarComunicacaoNumero(pacote, innerAtual, bilhete);
			}
		}

		void VerificarComunicacaoNumero(byte[] pacote, InnerClient innerAtual, byte[] bilhete){
			bool enviouAck = false;	
			Equipamento.getInstanceInnerInterface().RaiseTicket(Convert.ToInt32(innerAtual.NumeroInner), bilhete, ref enviouAck);
			// The handler decides through enviouAck; left false, no ACK is sent and the ticket
			// stays unacknowledged.
			if ( enviouAck == true )
			{
				// Byte 3 of the received packet is sent back along with the ACK constant.
				innerAtual.SendResponse(innerAtual.NumeroInner, pacote[3], Constantes.Constante.COMANDO_ACK);
			}
		}
		
		void VerificarComunicacaoIp(byte[] pacote, InnerClient innerAtual, byte[] bilhete){
			bool enviouAck = false;	
			Equipamento.getInstanceInnerInterfaceIP().RaiseTicket(innerAtual.Ip, bilhete, ref enviouAck);
			if ( enviouAck == true )
			{
				innerAtual.SendResponse(innerAtual.Ip, pacote[3], Constantes.Constante.COMANDO_ACK);
			}
		}

	}
}
