/*
 * Declares static bindings to functions exported by the native Elgin.dll, so managed code can call
 * into that library. Each method forwards its arguments to the export with the same name and hands
 * back the library's int result. The class keeps no state and enforces no order of calls, so any
 * sequencing is left to the caller and the library. Strings go out as ANSI text. Results come back
 * through caller-allocated StringBuilder buffers, VBByRefStr strings, or out/ref integers.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace IT_ELG1E
{
    /// <summary>
    /// Every member is static, so calls go through the type name and creating an instance gives
    /// access to nothing extra.
    /// </summary>
    public class Elgin
    {
        // Funções de comunicação com a porta serial
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_AbrePortaSerial();

        /// <summary>
        /// The DLL name has no path, so Windows finds it through its normal DLL search order the
        /// first time any of these methods runs. If the file can't be found, that call throws
        /// DllNotFoundException instead of returning a code.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_FechaPortaSerial();

        /// <summary>
        /// No EntryPoint is given, so each declaration binds to the export that matches its method
        /// name. With CharSet.Ansi the runtime also tries that name with an A suffix. A missing
        /// export throws EntryPointNotFoundException on the first call.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_LeituraX();

        /// <summary>
        /// Each String argument is copied into a temporary ANSI buffer for the length of the call.
        /// Characters outside the system code page may turn into substitutes, so accented text can
        /// reach the library altered.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_AbreCupom(String aCpf_Cnpj);

        /// <summary>
        /// The library writes into a buffer sized by the StringBuilder's Capacity. The caller must
        /// allocate it with room for the whole result plus its terminator before calling, and the
        /// text is copied back afterward.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_NumeroCupom(StringBuilder aNumeroCupom);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_CancelaCupom();

        /// <summary>
        /// All quantities, prices and discounts cross as strings, and nothing here converts them.
        /// Number formatting, such as the decimal separator and digit count, is the caller's job.
        /// aCasasDecimal is the only argument passed as a number.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_VendeItem(String aCodProd, String aDescricao, String aAliquota,
            String aTipQuantidade, String aQuantidade, int aCasasDecimal, String aValUnit,
            String aTipDesconto, String aValDesc);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_VendeItemDepartamento(String aCodProd, String aDescricao, String aAliquota,
        String aValUnit, String aQuantidade, String aAcrescimo, String aDesconto, String aIdcDepto,
        String aUnidMedida);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_CancelaItemGenerico(String aNumItem);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_IniciaFechamentoCupom(String AcresDesc, String aTipAcreDesc,
            String aValAcreDesc);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_EfetuaFormaPagamento(String aDesc, String aValor);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_TerminaFechamentoCupom(String aMensagem);

        /// <summary>
        /// With out, the caller needn't initialize aRet, and the runtime passes a pointer the
        /// library writes through. The returned int and aRet are separate results.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_VerificaZPendente(out int aRet);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_ReducaoZ(String aData, String aHora);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_Sangria(String aValor);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_Suprimento(String aValor, String aForma);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_RecebimentoNaoFiscal(String aIdTotalizador, String aValRec,
            String aFormPagto);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_AbreRelatorioGerencial();

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_RelatorioGerencial(String aTexto);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_FechaRelatorioGerencial();

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_AbreComprovanteNaoFiscalVinculado(String aFormPagto,
            String aValor, String aNumCupom);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_UsaComprovanteNaoFiscalVinculado(String aTexto);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_FechaComprovanteNaoFiscalVinculado();

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_IdentificaConsumidor(String aCpfCnpj, String aNome, String aEndereco);

        /// <summary>
        /// This reports through an integer, while the StringBuilder overload below reports as text
        /// and needs a preallocated buffer.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_VerificaEstadoGaveta(out int EstadoGaveta);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_VerificaEstadoGavetaStr(StringBuilder strEstado);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_AcionaGaveta();

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_AcionaGuilhotinaMFD(int oTipoCorte);

        /// <summary>
        /// VBByRefStr lets the library edit each string in place, and the runtime copies the edited
        /// buffer back into a new string. Its length stays the same, so the caller must pass
        /// strings already padded to the length the library fills, for example new string(' ', n).
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_DataHoraReducao([MarshalAs(UnmanagedType.VBByRefStr)]ref String Data, [MarshalAs(UnmanagedType.VBByRefStr)]ref String Hora);

        /// <summary>
        /// This has the same VBByRefStr padding rule as above. The StringBuilder overload that
        /// follows gets the same result through a Capacity-sized buffer.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_FlagsFiscais([MarshalAs(UnmanagedType.VBByRefStr)]ref String strFlag);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_FlagsFiscaisStr(StringBuilder strFlag);

        /// <summary>
        /// Unlike out, ref sends the caller's current values into the call, so all three ints must
        /// be initialized. The library may overwrite them, and the new values are visible after the
        /// call returns.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_VerificaEstadoImpressora(ref int ACK, ref int ST1, ref int ST2);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_StatusEstendidoMFD(ref int iStatus);

        /// <summary>
        /// This mixes two output styles. CodErro comes back through ref, and the message text lands
        /// in the StringBuilder, which still needs enough Capacity.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_RetornoImpressora(ref int CodErro, StringBuilder MensagemErro);

        /// <summary>
        /// This is one more VBByRefStr output, so pass a string that is already padded.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_NumeroCuponsCancelados([MarshalAs(UnmanagedType.VBByRefStr)]ref String NumeroCancelamentos);

        /// <summary>
        /// Each StringBuilder is a separate buffer, and each needs its own Capacity set before the
        /// call.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_InicioFimCOOsMFD(StringBuilder cCOOInicial, StringBuilder cCOOFinal);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_DadosUltimaReducaoMFD(StringBuilder sDados);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_InicioFimGTsMFD(StringBuilder cGTInicial, StringBuilder cGTFinal);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_DataHoraImpressora(StringBuilder Data, StringBuilder Hora);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_NumeroCaixa(StringBuilder NumeroCaixa);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_NumeroReducoes(StringBuilder Reducoes);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_VendaBruta(StringBuilder strRetorno);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_Cancelamentos(StringBuilder Cancelamentos);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_Descontos(StringBuilder Descontos);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_VendaLiquida(StringBuilder VendaLiquida);

        /// <summary>
        /// These take no arguments and give the caller nothing but the int result. Whatever else
        /// they produce stays with the library.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_RegistrosTipo60();

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_RelatorioTipo60Mestre();

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_MapaResumo();

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_AutenticacaoMFD(String Linhas, String Texto);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_ImprimeCheque(String Banco, String Valor, String Favorecido, String Cidade, String Data, String Mensagem);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_VerificaStatusCheque(ref int iStatusCheque);

        /// <summary>
        /// NumeroLinhas goes by value, so it isn't changed on the caller's side.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_LinhasEntreCupons(int NumeroLinhas);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_AbreRecebimentoNaoFiscalMFD(String Cpf_Cnpj, String Nome, String Endereco);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_EfetuaRecebimentoNaoFiscalMFD(String indexTotalizador, String valor);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_AcrescimoDescontoSubtotalRecebimentoMFD(String flagDescAcresc, String tipoDescAcresc, String valor);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_IniciaFechamentoRecebimentoNaoFiscalMFD(String flagDescAcresc, String tipoDescAcresc, String valorAcres, String valorDesc);

        /// <summary>
        /// All four arguments are strings, including the installment count, so the caller formats
        /// nrParcelas as text.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_EfetuaFormaPagamentoMFD(String formaPgto, String valor, String nrParcelas, String DescricaoFormaPgto);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_VerificaTotalizadoresNaoFiscaisMFD(StringBuilder nomes);

        /// <summary>
        /// Totalizador is the input, and valor is a StringBuilder the library fills with the
        /// matching amount.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_ValorTotalizadorNaoFiscalMFD(String Totalizador, StringBuilder valor);

        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_DadosUltimaReducao(StringBuilder sDados);

        /// <summary>
        /// Three strings go in and only the int code comes back, since no output buffer is
        /// declared.
        /// </summary>
        [DllImport(@"Elgin.dll", CharSet = CharSet.Ansi)]
        unsafe public static extern int Elgin_EstornoNaoFiscalVinculadoMFD(String Cpf_Cnpj, String Nome,String Endereco);
    }
}
