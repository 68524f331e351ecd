/*
 * Exercises each driver routine once through the DLL_IMP field set up by Caixa: port, status,
 * drawer, receipts, reports, reductions, non-fiscal operations and the type 60 file. Printed text
 * is captured with Impresso and errors with Erros. Tests that check totals run ReducaoZ first, so
 * the closing MapaResumo holds only their own movement.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ClsSerializar;
using Kcms.Class;
using Xunit;
using static IT_ABS.DLL_IMP;

namespace IT_ELG1E.Tests {
	// Um teste por rotina do driver
	public class RotinasTests : Caixa {
		[Fact]
		public void PortaFechadaEAbertaDeNovo() {
			// With the port closed, the drawer call fails and logs a communication error, and
			// reopening the same port restores it.
			Assert.True(ecf.KCMS_FecharPorta("COM1"));
			Assert.False(ecf.KCMS_AbrirGaveta());
			Assert.Contains("Sem comunicação com o ECF", Erros);
			Assert.True(ecf.KCMS_AbrirPorta("COM1"));
			Assert.True(ecf.KCMS_AbrirGaveta());
		}

		[Fact]
		public void Status() {
			_RetornoStatus RetornoStatus = _RetornoStatus.NAO;
			Assert.True(ecf.KCMS_LerStatus(_Status.ImpressoraOnLine, ref RetornoStatus));
			Assert.Equal(_RetornoStatus.SIM, RetornoStatus);
			Assert.True(ecf.KCMS_LerStatus(_Status.ReducaoZPendente, ref RetornoStatus));
			Assert.Equal(_RetornoStatus.NAO, RetornoStatus);
			Assert.True(ecf.KCMS_LerStatus(_Status.MFD, ref RetornoStatus));
			// MFD is answered with MFDOK rather than SIM.
			Assert.Equal(_RetornoStatus.MFDOK, RetornoStatus);
		}

		[Fact]
		public void GavetaAberta() {
			_RetornoStatus RetornoStatus = _RetornoStatus.NAO;
			Assert.True(ecf.KCMS_AbrirGaveta());
			Assert.True(ecf.KCMS_LerStatus(_Status.GavetaAberta, ref RetornoStatus));
			Assert.Equal(_RetornoStatus.GAVETA50, RetornoStatus);
		}

		[Fact]
		public void NumeroDoCupom() {
			int NrCupom = 0;
			int Proximo = 0;
			decimal Valor = 0;
			Assert.True(ecf.KCMS_AbrirCupom(ref NrCupom));
			Assert.True(ecf.KCMS_LerValor(_TipoValor.NrCupom, ref Valor));
			// LerValor returns the number AbrirCupom gave, as a decimal.
			Assert.Equal(NrCupom, Valor);
			Assert.True(ecf.KCMS_FechamentoEspecial());
			Assert.True(ecf.KCMS_AbrirCupom(ref Proximo));
			// A receipt ended with FechamentoEspecial still uses up its number, so the next one is
			// one higher.
			Assert.Equal(NrCupom + 1, Proximo);
			Assert.True(ecf.KCMS_FechamentoEspecial());
		}

		[Fact]
		public void CupomDoConsumidorIdentificado() {
			int NrCupom = 0;
			Assert.True(ecf.KCMS_IdentificaConsumidor("123.456.789-09", "FULANO"));
			// The identification is set before the receipt opens and shows up in the text printed
			// at opening.
			Assert.Contains("123.456.789-09", Impresso(() => Assert.True(ecf.KCMS_AbrirCupom(ref NrCupom))));
			Assert.True(ecf.KCMS_FechamentoEspecial());
		}

		[Fact]
		public void Venda() {
			int NrCupom = 0;
			Assert.True(ecf.KCMS_AbrirCupom(ref NrCupom));
			Assert.True(ecf.KCMS_VenderItem("1", "ARROZ", "TA", 2, "UN", 5.50m, 0));
			Assert.True(ecf.KCMS_VenderItem("2", "QUEIJO", "F", 1.5m, "KG", 12.30m, 0));
			Assert.True(ecf.KCMS_VenderItem("3", "FEIJAO", "I", 1, "UN", 7m, 0));
			// Item 3 is cancelled, so its 7,00 is left out of the total.
			Assert.True(ecf.KCMS_CancelarItem(3));
			// A negative value is a discount of 1,00.
			Assert.True(ecf.KCMS_TotalizarCupom(0, -1m));
			Assert.True(ecf.KCMS_PagandoCupom(30m, 1));
			string impresso = Impresso(() => Assert.True(ecf.KCMS_FecharCupom(new List<string> { "VOLTE SEMPRE", "OBRIGADO" })));
			// 11,00 + 18,45 - 1,00 = 28,45
			Assert.Matches(@"TROCO\s+1,55", impresso);
			// Footer lines are printed in the given order, each ending in a newline.
			Assert.Contains("VOLTE SEMPRE\nOBRIGADO\n", impresso);
		}

		[Fact]
		public void CupomCancelado() {
			int NrCupom = 0;
			CupomPago(10m, 0, 10m);
			// CancelarCupom works on the receipt CupomPago just closed, and a second call has
			// nothing left to cancel and fails.
			Assert.True(ecf.KCMS_CancelarCupom());
			Assert.False(ecf.KCMS_CancelarCupom());
			Assert.Contains("Cancelamento inválido.", Erros);
			Assert.True(ecf.KCMS_AbrirCupom(ref NrCupom));
			Assert.True(ecf.KCMS_VenderItem("1", "ARROZ", "TA", 1, "UN", 5m, 0));
			Assert.True(ecf.KCMS_FechamentoEspecial());
			// FechamentoEspecial also ends a receipt that has no items.
			Assert.True(ecf.KCMS_AbrirCupom(ref NrCupom));
			Assert.True(ecf.KCMS_FechamentoEspecial());
		}

		[Fact]
		public void RelatorioGerencialEDocVinculado() {
			string impresso = Impresso(() => {
				Assert.True(ecf.KCMS_EmitirRelatGerencial(new List<string> { "LINHA UM", new string('X', 60) }));
				Assert.True(ecf.KCMS_EmitirDocVinculado(new List<string> { "VIA DO CLIENTE" }, 1));
			});
			Assert.Contains("LINHA UM", impresso);
			// The 60-character line comes out no wider than 48 characters.
			Assert.Contains(new string('X', 48) + "\n", impresso);
			Assert.DoesNotContain(new string('X', 49), impresso);
			Assert.Contains("VIA DO CLIENTE", impresso);
		}

		[Fact]
		public void LeituraX() {
			Assert.Contains("LEITURA X", Impresso(() => Assert.True(ecf.KCMS_LeituraX())));
		}

		[Fact]
		public void ReducaoZComMapaResumo() {
			// The earlier reduction sets the starting point: its final grand total and COO are
			// where this movement begins.
			MapaResumo Anterior = ReducaoZ();
			int NrCupom = 0;
			// A gross of 11 less a discount of 1 is 10, so paying 20 leaves the 10 change checked
			// below.
			CupomPago(11m, 1m, 20m);
			Assert.True(ecf.KCMS_AbrirCupom(ref NrCupom));
			Assert.True(ecf.KCMS_VenderItem("1", "ARROZ", "TA", 1, "UN", 5m, 0));
			Assert.True(ecf.KCMS_FechamentoEspecial());
			MapaResumo MP = ReducaoZ();
			Assert.Equal(DateTime.Today, MP.Dt_Movimento);
			// The 5 of the cancelled receipt still counts in gross: 11 + 5 = 16.
			Assert.Equal(16m, MP.groB);
			Assert.Equal(16m, MP.GTDiferenca);
			Assert.Equal(Anterior.GranTotalFinal, MP.GranTotalInicial);
			Assert.Equal(1m, MP.ValDeskCupFiscal);
			Assert.Equal(5m, MP.ValCancCupFiscal);
			Assert.Equal(10m, MP.ValorTroco);
			Assert.Equal(Anterior.CooFinal + 1, MP.CooInicial);
			// The two receipts span three COO numbers.
			Assert.Equal(MP.CooInicial + 2, MP.CooFinal);
			Assert.Equal(2, MP.TotCupFiscal);
			Assert.Equal(1, MP.TotCupCancel);
			Assert.Equal(1, MP.CooCancelada);
		}

		[Fact]
		public void MapaResumoDaUltimaReducao() {
			MapaResumo Z = ReducaoZ();
			MapaResumo MP = new MapaResumo();
			// KCMS_MapaResumo rereads the last reduction, so it matches what ReducaoZ returned.
			Assert.True(ecf.KCMS_MapaResumo(ref MP));
			Assert.Equal(Z.Dt_Movimento, MP.Dt_Movimento);
			Assert.Equal(Z.CooFinal, MP.CooFinal);
			Assert.Equal(Z.GranTotalFinal, MP.GranTotalFinal);
			// Sem os relatórios da impressora, o mapa não é lido: falha e não zera o que já tinha
			Assert.True(ecf.KCMS_FecharPorta("COM1"));
			Assert.False(ecf.KCMS_MapaResumo(ref MP));
			Assert.Equal(Z.CooFinal, MP.CooFinal);
		}

		[Fact]
		public void SangriaSuprimentoEContraVale() {
			ReducaoZ();
			Assert.True(ecf.KCMS_Sangria(10m));
			Assert.True(ecf.KCMS_Suprimento(50m));
			Assert.True(ecf.KCMS_ContraVale(5m));
			MapaResumo MP = ReducaoZ();
			Assert.Equal(10m, MP.ValorSangria);
			Assert.Equal(50m, MP.ValorSuprimento);
			// Sangria, suprimento and contra-vale are all summed: 10 + 50 + 5 = 65.
			Assert.Equal(65m, MP.TotOPNF);
		}

		[Fact]
		public void TotalizadoresNaoFiscais() {
			// The order is checked as well as the names.
			Assert.Equal(new List<string> { "SANGRIA", "SUPRIMENTO", "CONTRA-VALE", "RECEBIMENTO" }, ecf.KCMS_GetTotalizadoresNaoFiscais());
		}

		[Fact]
		public void RecebimentoNaoFiscal() {
			ReducaoZ();
			Assert.True(ecf.KCMS_AbrirRecebimentoNaoFiscal());
			// 10 percent of 30 gives the surcharge of 3, so 33 is paid.
			Assert.True(ecf.KCMS_DescontoAcrescimoRecebimentoNaoFiscal(4, enmTipoDescontoAcrescimo.Acrescimo, enmTipoValorPercentual.Percentual, 10m, 30m));
			Assert.True(ecf.KCMS_PagarRecebimentoNaoFiscal("DINHEIRO", 33m, ""));
			Assert.True(ecf.KCMS_FecharRecebimentoNaoFiscal(""));
			Assert.True(ecf.KCMS_AbrirRecebimentoNaoFiscal());
			Assert.True(ecf.KCMS_DescontoAcrescimoRecebimentoNaoFiscal(4, enmTipoDescontoAcrescimo.Desconto, enmTipoValorPercentual.Valor, 2m, 20m));
			// The second receipt, 20 less a discount of 2, is cancelled, which gives the 18 of
			// CancelamentoNF.
			Assert.True(ecf.KCMS_CancelarCupomNF());
			MapaResumo MP = ReducaoZ();
			Assert.Equal(3m, MP.AcrescimoNF);
			Assert.Equal(2m, MP.DescontoNF);
			Assert.Equal(18m, MP.CancelamentoNF);
			// Only the first receipt's 30 counts, without its surcharge.
			Assert.Equal(30m, MP.TotOPNF);
		}

		[Fact]
		public void RegistrosTipo60() {
			MapaResumo Z = ReducaoZ();
			// The file is deleted first, so reading it proves that KCMS_Nfp wrote it in this call.
			File.Delete("c:\\RETORNO.txt");
			Assert.True(ecf.KCMS_Nfp(DateTime.Today));
			string[] Linhas = File.ReadAllLines("c:\\RETORNO.txt");
			// Values start at column 27: the date at index 2, the final COO at index 9 and the
			// grand total at index 11, which decimal.Parse reads under the pt-BR culture set by
			// Caixa.
			Assert.Equal(DateTime.Today.ToString("dd/MM/yyyy"), Linhas[2].Substring(27));
			Assert.Equal(Z.CooFinal, int.Parse(Linhas[9].Substring(27)));
			Assert.Equal(Z.GranTotalFinal, decimal.Parse(Linhas[11].Substring(27)));
		}
	}
}
