using System;

namespace IT_ABS {
	// Registro dos erros dos drivers: o usuário vê cada um
	public static class DLL_Logs {
		public static void AddErro(string MsgErro) {
			Console.Error.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " ERRO: " + MsgErro);
		}
	}
}
