/*
 * Event contract for terminal traffic, dispatched by DispId. Ticket and TicketJava are the only
 * events with an [In, Out] flag, enviouAck, that a handler sets to ask for an acknowledgement. The
 * Java variants carry text where the others carry byte arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace Brimeno.Inner.Interface
{
	[ComVisible(true)]
	[Guid("1A585C4D-3371-48dc-AF8A-AFFECC1B0967")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IEventos
	{
		[DispId( 1 )]
		void Ack([In]ref int numeroInner, [In]ref byte comando);
		[DispId( 2 )]
		void Connected([In]ref int numeroInner);
		[DispId( 3 )]
		void Data([In]ref int numeroInner, [In]ref byte comando, [In]ref byte[] pacote);
		[DispId( 4 )]
		void Disconnected([In]ref int numeroInner);
		[DispId( 5 )]
		void Nack([In]ref int numeroInner, [In]ref byte comando);
		/// <summary>
		/// The ticket bytes travel in the parameter named comando.
		/// </summary>
		[DispId( 6 )]
		void Ticket([In]ref int numeroInner, [In]ref byte[] comando, [In, Out]ref Boolean enviouAck);
		[DispId( 7 )]
		void Timeout([In]ref int numeroInner, [In]ref byte comando);
		[DispId( 8 )]
		void TicketJava([In]ref int numeroInner, [In]ref string comando, [In, Out]ref Boolean enviouAck);
		[DispId( 9 )]
		void DataJava([In]ref int numeroInner, [In]ref byte comando, [In]ref string pacote);
	}
}
