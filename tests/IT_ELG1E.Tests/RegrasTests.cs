/*
 * Checks the rules the driver's routines rest on. Each test starts from a Caixa with pt-BR
 * culture, the port open and driver errors captured in Erros. Two tests call ConvertValue
 * directly; the rest drive receipts through DLL_IMP and then read the ReducaoZ summary or the
 * logged error text.
 */
using System;
using System.Collections.Generic;
using ClsSerializar;
using Kcms.Class;
using Xunit;

namespace IT_ELG1E.Tests {
	// As regras em que as rotinas do driver se apoiam
	public class RegrasTests : Caixa {
		[Fact]
		public void RetornoElginLevaOErroAoLog() {
			IT_ELG1E driver = (IT_ELG1E)ecf;
			// Return code 1 counts as success and logs nothing, so Erros stays empty.
			Assert.True(driver.RetornoElgin(1));
			Assert.Equal("", Erros);
			// Any other code returns false and writes its message to DLL_Logs, which Caixa has
			// redirected into Erros.
			Assert.False(driver.RetornoElgin(8014));
			Assert.Contains("Meio de Pagamento não cadastrado no ECF.", Erros);
			Assert.False(driver.RetornoElgin(-27));
			Assert.Contains("ACK = 6, ST1 = 2, ST2 = 0", Erros);
		}

		[Fact]
		public void ConvertValueNasCadeiasDaImpressora() {
			// There are no implied decimals: the twelve digits parse as the integer 1250, and
			// rounding to 2 places leaves it unchanged.
			Assert.Equal(1250m, ConvertValue.ToDecimal("000000001250", enmCalcType.Normal, 2));
			// Under pt-BR the comma is the decimal mark, so 12.345 is rounded half away from zero
			// to 12.35.
			Assert.Equal(12.35m, ConvertValue.ToDecimal("12,345", enmCalcType.Normal, 2));
			Assert.Equal(1234.56m, ConvertValue.ToDecimal("1.234,56"));
			Assert.Equal(12, ConvertValue.ToInt(" 012"));
			Assert.Equal("10", ConvertValue.IntToBinary(2));
			Assert.Equal("AB   ", ConvertValue.ToString("AB", 5));
			Assert.Equal("ABC", ConvertValue.ToString("ABCDEF", 3));
			Assert.Equal(new DateTime(2026, 12, 11), ConvertValue.ToDateTime("11/12/2026"));
		}

		[Fact]
		public void ConvertValueComEntradaInvalida() {
			// Two decimal marks make the parse throw, and the catch turns that into 0.
			Assert.Equal(0m, ConvertValue.ToDecimal("1,2,3"));
			// Null reaches Trim, whose exception is caught as well, and 0 rounded stays 0.
			Assert.Equal(0m, ConvertValue.ToDecimal(null, enmCalcType.Normal, 2));
			Assert.Equal(0, ConvertValue.ToInt("X1"));
			Assert.Equal("", ConvertValue.ToString(null));
			Assert.Equal("   ", ConvertValue.ToString(null, 3));
			Assert.Equal(DateTime.MinValue, ConvertValue.ToDateTime("32/13/2026"));
		}

		[Fact]
		public void MapaResumoLidoNosIndicesDoDriver() {
			int NrCupom = 0;
			ReducaoZ();
			Assert.True(ecf.KCMS_AbrirCupom(ref NrCupom));
			Assert.True(ecf.KCMS_VenderItem("1", "A", "TA", 1, "UN", 10m, 0));
			Assert.True(ecf.KCMS_VenderItem("2", "B", "TF", 1, "UN", 1m, 0));
			Assert.True(ecf.KCMS_VenderItem("3", "C", "I", 1, "UN", 2m, 0));
			Assert.True(ecf.KCMS_VenderItem("4", "D", "N", 1, "UN", 3m, 0));
			Assert.True(ecf.KCMS_VenderItem("5", "E", "F", 1, "UN", 4m, 0));
			// Gross is 10+1+2+3+4 = 20, and the 0.5 surcharge brings the total to 20.5, so paying
			// 30 leaves 9.5 change.
			Assert.True(ecf.KCMS_TotalizarCupom(0, 0.5m));
			Assert.True(ecf.KCMS_PagandoCupom(30m, 4));
			Assert.True(ecf.KCMS_FecharCupom(new List<string>()));
			MapaResumo MP = ReducaoZ();
			Assert.Equal(20m, MP.groB);
			// TA and TF both land in ICMSAliq: 10 + 1 = 11.
			Assert.Equal(11m, MP.ICMSAliq);
			Assert.Equal(2m, MP.ICMSIsenAliq);
			Assert.Equal(3m, MP.ICMSNAliq);
			Assert.Equal(3m, MP.ValorNTRegistradoFiscal);
			Assert.Equal(4m, MP.SubsTributariaICMS);
			Assert.Equal(0.5m, MP.ValAcrCupFiscal);
			Assert.Equal(0m, MP.ValDeskCupFiscal);
			Assert.Equal(9.5m, MP.ValorTroco);
		}

		[Fact]
		public void AliquotaDesconhecidaEItemNaoVendido() {
			int NrCupom = 0;
			Assert.True(ecf.KCMS_AbrirCupom(ref NrCupom));
			// T18 is rejected, and the rejected item takes no number: item 1 can't be cancelled
			// until the next sale.
			Assert.False(ecf.KCMS_VenderItem("1", "ARROZ", "T18", 1, "UN", 5m, 0));
			Assert.Contains("Alíquota não definida no comando de venda.", Erros);
			Assert.False(ecf.KCMS_CancelarItem(1));
			Assert.Contains("Item não vendido no cupom.", Erros);
			Assert.True(ecf.KCMS_VenderItem("1", "ARROZ", "TA", 1, "UN", 5m, 0));
			Assert.True(ecf.KCMS_CancelarItem(1));
			Assert.False(ecf.KCMS_CancelarItem(1));
			Assert.Contains("Tentativa de operação sobre item cancelado.", Erros);
			Assert.True(ecf.KCMS_FechamentoEspecial());
		}

		[Fact]
		public void PagamentoInferiorEFormaNaoCadastrada() {
			int NrCupom = 0;
			Assert.True(ecf.KCMS_AbrirCupom(ref NrCupom));
			Assert.True(ecf.KCMS_VenderItem("1", "ARROZ", "TA", 1, "UN", 10m, 0));
			Assert.True(ecf.KCMS_TotalizarCupom(0, 0));
			// Form 2 pays only half, so closing fails, but the 5 already paid still counts, and 5
			// more with form 3 closes the receipt.
			Assert.True(ecf.KCMS_PagandoCupom(5m, 2));
			Assert.False(ecf.KCMS_FecharCupom(new List<string>()));
			Assert.Contains("Total pago inferior ao total do cupom.", Erros);
			Assert.True(ecf.KCMS_PagandoCupom(5m, 3));
			Assert.True(ecf.KCMS_FecharCupom(new List<string>()));

			Assert.True(ecf.KCMS_AbrirRecebimentoNaoFiscal());
			Assert.True(ecf.KCMS_DescontoAcrescimoRecebimentoNaoFiscal(4, enmTipoDescontoAcrescimo.Desconto, enmTipoValorPercentual.Valor, 0, 10m));
			// A payment named PIX is refused with the unregistered-form message, and
			// CancelarCupomNF then ends the receipt.
			Assert.False(ecf.KCMS_PagarRecebimentoNaoFiscal("PIX", 10m, ""));
			Assert.Contains("Meio de Pagamento não cadastrado no ECF.", Erros);
			Assert.True(ecf.KCMS_CancelarCupomNF());
		}
	}
}
