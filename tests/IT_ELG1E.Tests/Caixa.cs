using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ClsSerializar;
using IT_ABS;
using Xunit;

namespace IT_ELG1E.Tests {
	// Faz a parte do programa de frente de caixa, como o exemplo: cultura pt-BR, o driver como um DLL_IMP, porta aberta
	public abstract class Caixa : IDisposable {
		protected readonly DLL_IMP ecf;
		readonly StringWriter erros = new StringWriter();
		readonly TextWriter stderr = Console.Error;

		protected Caixa() {
			// Both the current thread and threads created later use pt-BR, so decimals read and
			// print with a comma, as in "1,55".
			CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
			ecf = new IT_ELG1E();
			Assert.True(ecf.KCMS_AbrirPorta("COM1"));
			// Redirected only after the port opens, so Erros holds just what the test body caused.
			Console.SetError(erros);
		}

		public void Dispose() {
			// Um teste que falhou no meio não deixa cupom aberto para os seguintes
			Elgin.Elgin_CancelaCupom();
			Console.SetError(stderr);
		}

		// Erros que o driver mandou ao DLL_Logs
		protected string Erros {
			get { return erros.ToString(); }
		}

		protected MapaResumo ReducaoZ() {
			MapaResumo MP = new MapaResumo();
			Assert.True(ecf.KCMS_ReducaoZ(DateTime.Now, ref MP));
			return MP;
		}

		protected void CupomPago(decimal Preco, decimal Desconto, decimal Pago) {
			int NrCupom = 0;
			Assert.True(ecf.KCMS_AbrirCupom(ref NrCupom));
			Assert.True(ecf.KCMS_VenderItem("1", "ARROZ", "TA", 1, "UN", Preco, 0));
			Assert.True(ecf.KCMS_TotalizarCupom(0, -Desconto));
			Assert.True(ecf.KCMS_PagandoCupom(Pago, 1));
			Assert.True(ecf.KCMS_FecharCupom(new List<string>()));
		}

		/// <summary>
		/// libc exists only on Unix-like systems, so Impresso works only there.
		/// </summary>
		[DllImport("libc")]
		static extern int dup(int fd);

		[DllImport("libc")]
		static extern int dup2(int fd, int fd2);

		[DllImport("libc")]
		static extern int close(int fd);

		// O que a impressora imprimiu durante a ação: a saída padrão do processo, desviada para um arquivo
		protected static string Impresso(Action acao) {
			string arquivo = Path.GetTempFileName();
			int saida = dup(1);
			using(FileStream f = File.OpenWrite(arquivo)) {
				// Repoints descriptor 1 itself, so output written by native code lands in the file
				// too, not just Console.Out.
				dup2(f.SafeFileHandle.DangerousGetHandle().ToInt32(), 1);
				try {
					acao();
				}
				finally {
					// Restored in finally so a failing assertion inside acao does not leave stdout
					// pointing at the file; the saved copy is then closed.
					dup2(saida, 1);
					close(saida);
				}
			}
			string _rt = File.ReadAllText(arquivo);
			File.Delete(arquivo);
			return _rt;
		}
	}
}
