/*
 * Event contract raised toward COM clients, one method per event, each first reporting which
 * terminal it concerns through numeroInner. Because it is an IDispatch interface, clients bind by
 * DispId and not by member order, so the numbers 1 to 20 must stay fixed even if members move.
 * Every argument is passed by ref with [In], so a handler reads the values but nothing it writes
 * is returned.
 */
using System.Runtime.InteropServices;

namespace Brimeno.ComunicacaoBio.Comunicacao.Interface
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IEventosBio
    {
        /// <summary>
        /// DispId 1 carries a numeric code plus title and description;
        /// TratarListaUsuariosSemDigital raises code 11 through RaiseErro when parsing fails.
        /// </summary>
        [DispId(1)]
        void DisparaErro([In]ref int numeroInner, [In]ref int codigo, [In]ref string titulo, [In]ref string descricao);
        [DispId(2)]
        void DisparaConectado([In]ref int numeroInner);
        [DispId(3)]
        void DisparaModulo([In]ref int numeroInner, [In]ref string modulo, [In]ref byte retorno);        
        [DispId(4)]
        void DisparaVersaoModulo([In]ref int numeroInner, [In]ref string versao);
        [DispId(5)]
        void DisparaQuantidadeUsuarios([In]ref int numeroInner, [In]ref short quantidade);   
		[DispId(6)]
        void DisparaCadastrarTemplateSensor([In]ref int numeroInner, [In]ref byte retorno);
		[DispId(7)]
        void DisparaVerificacao([In]ref int numeroInner, [In]ref byte retorno);		
		[DispId(8)]
        void DisparaIdentificacao([In]ref int numeroInner, [In]ref byte retorno, [In]ref string cartao);
		[DispId(9)]
        void DisparaConfiguracao([In]ref int numeroInner, [In]ref byte resultado);
		[DispId(10)]
        void DisparaTemplateSensor([In]ref int numeroInner, [In]ref byte resultado, [In]ref byte[] templ);
		/// <summary>
		/// Templates arrive as a string array, not as raw bytes as in DisparaTemplateSensor.
		/// </summary>
		[DispId(11)]
        void DisparaTemplateUsuario([In]ref int numeroInner, [In]ref byte resultado, [In]ref string usuario, [In] ref string[] templ);
		[DispId(12)]
        void DisparaExcluirUsuario([In]ref int numeroInner, [In]ref byte resultado, [In]ref string usuario);
		/// <summary>
		/// A list can arrive in several events; ultimaLista marks the final one.
		/// </summary>
		[DispId(13)]
        void DisparaListarUsuarios([In]ref int numeroInner, [In]ref string[] lista, [In]ref bool ultimaLista);
		[DispId(14)]
        void DisparaIncluirUsuario([In]ref int numeroInner, [In]ref byte resultado, [In]ref string usuario);
		[DispId(15)]
		void DisparaMachTemplate([In]ref int numeroInner, [In]ref byte resultado);	
		[DispId(16)]
		void DisparaFinalizadoComSucesso([In]ref int numeroInner, [In]ref byte resultado);
		[DispId(17)]
		void DisparaRetornoListaUsuariosSemDigital([In]ref int numeroInner, [In]ref string[] usuarios);
		/// <summary>
		/// Reports only a result byte for a settings request.
		/// </summary>
		[DispId(18)]
		void DisparaAjustes([In]ref int numeroInner, [In]ref byte resultado);	
		[DispId(19)]
		void DisparaOK([In]ref int numeroInner, [In]ref byte comando);
		/// <summary>
		/// Generic pair: DisparaOK acknowledges a command, DisparaDados delivers the command's raw
		/// data.
		/// </summary>
		[DispId(20)]
		void DisparaDados([In]ref int numeroInner, [In]ref byte comando, [In]ref byte[] dados);
    }
}
