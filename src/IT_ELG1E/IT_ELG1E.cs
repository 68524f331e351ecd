/*
 * Implements the DLL_IMP printer contract by forwarding each KCMS_ operation to calls on the
 * static Elgin class and turning their integer results into true or false. Every command follows
 * one pattern: a direct result of 1 is success. Any other result makes the method read the
 * printer's error code through Elgin_RetornoImpressora and pass it to RetornoElgin, which logs a
 * matching message through ExibeErro and returns true only for 1. SetTamanho, ConvertAliquota and
 * ConvertFormaPGTO shape arguments to fixed widths and codes before they are sent. Consumer data
 * saved by KCMS_IdentificaConsumidor is read when a coupon or non-fiscal receipt is opened or
 * cancelled. KCMS_ReducaoZ fills TotOPNF through getTotalOperNaoFiscais before the reduction, so
 * KCMS_MapaResumo can pass it on with the other totals.
 */
using System;
using System.Collections.Generic;
using ClsSerializar;
using IT_ABS;
using Kcms.Class;
using Kcms.Functions;
using System.IO;
using System.Text;

namespace IT_ELG1E {
    public class IT_ELG1E: DLL_IMP {
		/// <summary>
		/// Payment code and amount of the most recent KCMS_PagandoCupom call, overwritten on each
		/// call.
		/// </summary>
		IT_ELG1E._UltimoPGTO UltimoPGTO;
		private bool[] situacaoLog = new bool[15];
		/// <summary>
		/// Sum built by getTotalOperNaoFiscais, reset to 0 at the start of each run of that method,
		/// and passed to PreencheMapaResumo by KCMS_MapaResumo; it keeps its last value between
		/// runs.
		/// </summary>
		private decimal TotOPNF = 0;
		/// <summary>
		/// These three are filled from the comma-separated last-reduction data in KCMS_MapaResumo
		/// (fields 34, 33 and 32, each divided by 100), and they stay 0 until that read succeeds
		/// once.
		/// </summary>
		private decimal AcrescimoNF = 0;
		private decimal DescontoNF = 0;
		private decimal CancelamentoNF = 0;

		/// <summary>
		/// Value type holding the last payment, so assigning its fields through UltimoPGTO changes
		/// the field in place rather than a copy.
		/// </summary>
		private struct _UltimoPGTO
		{
			public int CodForma;
			public decimal VlrCompra;
		}
        public IT_ELG1E() : base() {
		}

		/// <summary>
		/// Single logging path for the class: non-empty text goes to DLL_Logs.AddErro, and an empty
		/// string is dropped, so callers that pass "" log nothing.
		/// </summary>
		public void ExibeErro(string MsgErro)
		{
			if(MsgErro != "")
		    	DLL_Logs.AddErro(MsgErro);
		}

        /// <summary>
        /// Maps a result or error code to success and a logged message. Callers pass either a
        /// direct command result or the code read back from Elgin_RetornoImpressora, and in both
        /// cases only 1 counts as success; the switch adds the message but never changes the
        /// result.
        /// </summary>
        public bool RetornoElgin(int Ret) {
			bool _rt = false;
			try {
				// The result is fixed here before the switch, so a code with a message still
				// returns false, and 1 returns true without logging.
				_rt = (Ret == 1);

				// Codes with no case below, such as 1, fall through the switch and log nothing.
				switch(Ret) {
					case 0:
						ExibeErro("Erro de execução da função ou \n sem comunicação com o ECF");
						break;

					case -1:
						ExibeErro("Sem comunicação com o ECF");
						break;

					case -2:
						ExibeErro("Parâmetro inválido passado na função");
						break;

					case -3:
						ExibeErro("Alíquota não programada no ECF");
						break;

					case -4:
						ExibeErro("O arquivo de inicialização Elgin.ini não foi \n encontrado no diretório de sistema do Windows");
						break;

					case -5:
						ExibeErro("Erro ao Abrir a porta de Comunicação");
						break;

					case -6:
						ExibeErro("Impressora desligada ou cabo desconectado");
						break;

					case -7:
						// ExibeErro drops the empty string, so code -7 returns false with no log
						// entry.
						ExibeErro("");
						break;

					case -8:
						ExibeErro("Erro ao criar ou abrir o arquivo de status ou retorno");
						break;

					case -9:
						ExibeErro("Erro ao fechar a porta");
						break;

					case -10:
						ExibeErro("ECF Inoperante");
						break;

					case -24:
						ExibeErro("Forma de Pagamento não programada");
						break;

					case -27:
					{
						// Start at 0, so any value the status call leaves unset is logged as 0.
						int ACK = 0;
						int ST1 = 0;
						int ST2 = 0;

						// The status call's own result is not checked; its only use is to add the
						// raw ACK, ST1 and ST2 numbers to the logged message for this code.
						Elgin.Elgin_VerificaEstadoImpressora(ref ACK, ref ST1, ref ST2);

						ExibeErro("Erro não definido : ACK = " + ACK + ", ST1 = " + ST1 + ", ST2 = " + ST2);
					}
						break;

					case -28:
						ExibeErro("Time Out esgotou");
						break;

					case -36:
						ExibeErro("Forma de pagamento não finalizada");
						break;

					case -50:
						ExibeErro("Número de série inválido.");
						break;

					case 2:
						ExibeErro("Memória RAM foi corrompida.");
						break;

					case 1000:
						ExibeErro("Memória Fiscal foi desconectada.");
						break;

					case 1001:
						ExibeErro("Erro de leitura na Memória Fiscal.");
						break;

					case 1002:
						ExibeErro("Memória está setada apenas para leitura.");
						break;

					case 1003:
						ExibeErro("Registro fora dos padrões (erro interno).");
						break;

					case 1004:
						ExibeErro("Memória Fiscal está lotada.");
						break;

					case 1005:
						ExibeErro("Número máximo de cartuchos excedidos.");
						break;

					case 1006:
						ExibeErro("Tentativa de gravar novo modelo de ECF.");
						break;

					case 1007:
						ExibeErro("Tentativa de gravação de qualquer dado \n antes da inicialização da Memória Fiscal.");
						break;

					case 1008:
						ExibeErro("Número máximo de usuários foi atingido.");
						break;

					case 1009:
						ExibeErro("Número máximo de intervenções foi atingido.");
						break;

					case 1010:
						ExibeErro("Número máximo de versões foi atingido.");
						break;

					case 1011:
						ExibeErro("Número máximo de reduções foi atingido.");
						break;

					case 1012:
						ExibeErro("Erro na gravação de registro na memória fiscal.");
						break;

					case 2000:
						ExibeErro("Erro de leitura no dispositivo físico.");
						break;

					case 2001:
						ExibeErro("Erro de leitura no dispositivo.");
						break;

					case 2002:
						ExibeErro("Dispositivo de transações foi desconectado.");
						break;

					case 3000:
						ExibeErro("Tipo de registro a ser gravado inválido.");
						break;

					case 3001:
						ExibeErro("Registro de transações está esgotado.");
						break;

					case 3002:
						ExibeErro("Tentativa de abrir nova transação \n com transação já aberta.");
						break;

					case 3003:
						ExibeErro("Tentativa de fechar uma transação \n que não se encontrava.");
						break;

					case 4000:
						ExibeErro("Erro de leitura no dispositivo físico.");
						break;

					case 4001:
						ExibeErro("Erro de escrita no dispositivo.");
						break;

					case 4002:
						ExibeErro("Dispositivo de contexto foi desconectado.");
						break;

					case 4003:
						ExibeErro("Leitura após final do arquivo.");
						break;

					case 4004:
						ExibeErro("Escrita após final do arquivo.");
						break;

					case 5000:
						ExibeErro("Versão de contexto fiscal no dispositivo não foi reconhecida.");
						break;

					case 5001:
						ExibeErro("CRC do dispositivo está incorreto.");
						break;

					case 5002:
						ExibeErro("Tentativa de escrita fora da área de contexto.");
						break;

					case 6000:
						ExibeErro("Relógio do ECF inconsistente.");
						break;

					case 6001:
						ExibeErro("Data/hora informadas não estão consistentes.");
						break;

					case 7000:
						ExibeErro("Nenhum mecanismo de impressão presente.");
						break;

					case 7001:
						ExibeErro("Atual mecanismo de impressão está desconectado.");
						break;

					case 7002:
						ExibeErro("Mecanismo não possui capacidade suficiente \n para realizar esta operação.");
						break;

					case 7003:
						ExibeErro("Impressora está sem papel para imprimir.");
						break;

					case 7004:
						ExibeErro("Faltou papel durante a impressão do comando.");
						break;

					case 8000:
						ExibeErro("Comando fora de seqüência.");
						break;

					case 8001:
						ExibeErro("Código mercadoria não válido.");
						break;

					case 8002:
						ExibeErro("Descrição inválida.");
						break;

					case 8003:
						ExibeErro("Quantidade não inválida.");
						break;

					case 8004:
						ExibeErro("Índice da alíquota não válido.");
						break;

					case 8005:
						ExibeErro("Alíquota não carregada.");
						break;

					case 8006:
						ExibeErro("Valor contém caracter inválido.");
						break;

					case 8007:
						ExibeErro("Total da operação igual a 0 (zero).");
						break;

					case 8008:
						ExibeErro("Alíquota não disponível para carga.");
						break;

					case 8009:
						ExibeErro("Valor da alíquota não válido.");
						break;

					case 8010:
						ExibeErro("Troca de situação tributária somente após Redução Z.");
						break;

					case 8011:
						ExibeErro("Índice do Meio de Pagamento não válido.");
						break;

					case 8012:
						ExibeErro("Meio de Pagamento indisponível para carga.");
						break;

					case 8013:
						ExibeErro("Cupom totalizado em 0 (zero).");
						break;

					case 8014:
						ExibeErro("Meio de Pagamento não cadastrado no ECF.");
						break;

					case 8015:
						ExibeErro("Carga de usuário permitido somente após Redução Z.");
						break;

					case 8016:
						ExibeErro("Dia sem movimento.");
						break;

					case 8017:
						ExibeErro("Total pago inferior ao total do cupom.");
						break;

					case 8018:
						ExibeErro("Gerencial não definido.");
						break;

					case 8019:
						ExibeErro("Índice do Gerencial fora da faixa.");
						break;

					case 8020:
						ExibeErro("Gerencial não disponível para carga.");
						break;

					case 8021:
						ExibeErro("Nome do Gerencial inválido.");
						break;

					case 8022:
						ExibeErro("Esgotado número de Gerenciais.");
						break;

					case 8023:
						ExibeErro("Acerto do horário de verão somente \n após a Redução Z.");
						break;

					case 8024:
						ExibeErro("Já acertou horário de verão.");
						break;

					case 8025:
						ExibeErro("Sem Alíquotas disponíveis para carga.");
						break;

					case 8026:
						ExibeErro("Item não vendido no cupom.");
						break;

					case 8027:
						ExibeErro("Quantidade a ser cancelada maior do que a quantidade vendida.");
						break;

					case 8028:
						ExibeErro("Cabeçalho possui campo(s) inválido(s).");
						break;

					case 8029:
						ExibeErro("Nome do Departamento não válido.");
						break;

					case 8030:
						ExibeErro("Departamento não encontrado.");
						break;

					case 8031:
						ExibeErro("Departamento não definido.");
						break;

					case 8032:
						ExibeErro("Não há Meio de Pagamento disponível.");
						break;

					case 8033:
						ExibeErro("Alteração de Meio de Pagamento somente \n após a Redução Z.");
						break;

					case 8034:
						ExibeErro("Nome do Documento Não Fiscal não pode ser vazio.");
						break;

					case 8035:
						ExibeErro("Não há mais Documentos Não Fiscais disponíveis.");
						break;

					case 8036:
						ExibeErro("Documento Não Fiscal indisponível para carga.");
						break;

					case 8037:
						ExibeErro("Número da redução inicial inválida.");
						break;

					case 8038:
						ExibeErro("Cabeçalho do documento já foi impresso.");
						break;

					case 8039:
						ExibeErro("Número máximo de linhas de propaganda excedidas.");
						break;

					case 8040:
						ExibeErro("Relógio já está no estado desejado.");
						break;

					case 8041:
						ExibeErro("Valor do acréscimo inconsistente.");
						break;

					case 8042:
						ExibeErro("NNão há meio de pagamento definido.");
						break;

					case 8043:
						ExibeErro("COO do documento vinculado inválido.");
						break;

					case 8044:
						ExibeErro("Índice do item inexistente no contexto.");
						break;

					case 8045:
						ExibeErro("Código de item não encontrado no cupom atual.");
						break;

					case 8046:
						ExibeErro("Percentual do desconto ultrapassou 100%.");
						break;

					case 8047:
						ExibeErro("Desconto do item inválido.");
						break;

					case 8048:
						ExibeErro("Falta definir valor percentual ou absoluto em \n operação de desconto/acréscimo.");
						break;

					case 8049:
						ExibeErro("Tentativa de operação sobre item cancelado.");
						break;

					case 8050:
						ExibeErro("Cancelamento de acréscimo/desconto inválidos.");
						break;

					case 8051:
						ExibeErro("Operação de acréscimo/desconto inválida.");
						break;

					case 8052:
						ExibeErro("Número de Departamentos esgotados.");
						break;

					case 8053:
						ExibeErro("Índice de Documento Não Fiscal fora da faixa.");
						break;

					case 8054:
						ExibeErro("Troca de Documento Não Fiscal somente após a Redução Z..");
						break;

					case 8055:
						ExibeErro("CNPJ e/ou Inscrição Estadual inválida(s).");
						break;

					case 8056:
						ExibeErro("Falta(m) parâmetro(s) no comando de abertura de \n Comprovante Crédito ou Débito.");
						break;

					case 8057:
						ExibeErro("Código e Nome do Documento Não Fiscal indefinidos.");
						break;

					case 8058:
						ExibeErro("Alíquota não definida no comando de venda.");
						break;

					case 8059:
						ExibeErro("Código e Nome do Meio de Pagamento não definidos.");
						break;

					case 8060:
						ExibeErro("Parâmetro de comando não informado.");
						break;

					case 8061:
						ExibeErro("Não há Documentos Não Fiscais definidos.");
						break;

					case 8062:
						ExibeErro("Acréscimo/Desconto de item já cancelado.");
						break;

					case 8063:
						ExibeErro("Não há acréscimo/desconto em item.");
						break;

					case 8064:
						ExibeErro("Item já possui acréscimo.");
						break;

					case 8065:
						ExibeErro("Operação de acréscimo em item ou subtotal \n só é valido para ICMS.");
						break;

					case 8066:
						ExibeErro("Valor do Comprovante Crédito ou Débito não informado.");
						break;

					case 8067:
						ExibeErro("COO inválido.");
						break;

					case 8068:
						ExibeErro("Índice do Meio de Pagamento no cupom inválido.");
						break;

					case 8069:
						ExibeErro("Documento Não Fiscal não encontrado.");
						break;

					case 8070:
						ExibeErro("Seqüência de pagamento não encontrada no cupom.");
						break;

					case 8071:
						ExibeErro("Meio de pagamento não permite CDC.");
						break;

					case 8072:
						ExibeErro("Valor insuficiente para pagar o cupom.");
						break;

					case 8073:
						ExibeErro("Meio de pagamento origem ou destino não encontrado \n no último cupom emitido.");
						break;

					case 8074:
						ExibeErro("Valor do estorno não pode exceder o valor do \n pagamento no meio origem.");
						break;

					case 8075:
						ExibeErro("Meios de pagamento origem e destino devem ser \n diferentes no estorno.");
						break;

					case 8076:
						ExibeErro("Percentual da alíquota inválido.");
						break;

					case 8077:
						ExibeErro("Não houve operação em subtotal para ser cancelada.");
						break;

					case 8078:
						ExibeErro("Só é permitida uma operação de acréscimo \n em subtotal por cupom.");
						break;

					case 8079:
						ExibeErro("Texto adicional do meio de pagamento \n deve ter no máximo 2 linhas.");
						break;

					case 8080:
						ExibeErro("Preço unitário ultrapassou o número \n máximo de dígitos permitido.");
						break;

					case 8081:
						ExibeErro("Código do departamento fora da faixa.");
						break;

					case 8082:
						ExibeErro("O valor do desconto não pode zerar o valor \n do cupom ou ser maior que o item.");
						break;

					case 8083:
						ExibeErro("Percentual de acréscimo não pode ser superior a 999,99%.");
						break;

					case 8084:
						ExibeErro("Valor do acréscimo ultrapassa o número \n máximo de dígitos permitido (13 dígitos).");
						break;

					case 8085:
						ExibeErro("Cupom sem venda em alíquota de ICMS.");
						break;

					case 8086:
						ExibeErro("Cancelamento inválido.");
						break;

					case 8087:
						ExibeErro("Texto de cliche do usuário deve ter \n no máximo três linhas.");
						break;

					case 8088:
						ExibeErro("Não houve venda de item não fiscal.");
						break;

					case 8089:
						ExibeErro("A data não pode ser inferior a data \n do último documento emitido.");
						break;

					case 8090:
						ExibeErro("A hora informada no comando não pode ser \n inferior ao horário do último documento.");
						break;

					case 8091:
						ExibeErro("Sem função.");
						break;

					case 8092:
						ExibeErro("Estado inválido para ajuste de relogio ou horário de verão.");
						break;

					case 8093:
						ExibeErro("A operação de CDC deve preceder as operações de \n estorno de meio de pagamento.");
						break;
						
					case 8094:
						ExibeErro("Senha inválida para inicialização do proprietário.");
						break;
						
					case 8095:
						ExibeErro("Erro gerado pelo mecanismo de cheques.");
						break;

					case 8096:
						ExibeErro("Comando válido somente após a abertura do dia.");
						break;

					case 9000:
						ExibeErro("Não foi encontrado nenhum cartucho de dados \n vazio para ser inicializado.");
						break;

					case 9001:
						ExibeErro("Cartucho com o número de série informado não foi encontrado.");
						break;

					case 9002:
						ExibeErro("Número de série do ECF é inválido na inicialização.");
						break;

					case 9003:
						ExibeErro("Cartucho de MFD desconectado ou com problemas.");
						break;

					case 9004:
						ExibeErro("Erro de escrita no dispositivo de MFD.");
						break;

					case 9005:
						ExibeErro("Erro na tentativa de posicionar ponteiro de leitura.");
						break;

					case 9006:
						ExibeErro("Endereço do Bad Sector informado é inválido.");
						break;

					case 9007:
						ExibeErro("Erro de leitura na MFD.");
						break;

					case 9008:
						ExibeErro("Tentativa de leitura além dos limites da MFD.");
						break;

					case 9009:
						ExibeErro("MFD não possui mais espaço para escrita.");
						break;

					case 9010:
						ExibeErro("Leitura da MFD serial é interrompida por \n comando diferente de LeImpressao.");
						break;

					case 10000:
						ExibeErro("Estado inválido para registro sendo codificado.");
						break;

					case 10001:
						ExibeErro("Inconsistência nos parâmetros lidos no Logger.");
						break;

					case 10002:
						ExibeErro("Registro inválido detectado no Logger.");
						break;

					case 10003:
						ExibeErro("Erro interno.");
						break;

					case 11000:
						ExibeErro("Parâmetro repassado ao comando é inválido.");
						break;

					case 11001:
						ExibeErro("Alíquota não cadastrada no ECF.");
						break;

					case 11002:
						ExibeErro("Valor inválido para parâmetro do comando.");
						break;

					case 11003:
						ExibeErro("String contém seqüência de caracteres inválidos.");
						break;

					case 11004:
						ExibeErro("Parâmetro foi declarado 2 ou mais vezes na lista.");
						break;

					case 11005:
						ExibeErro("Parâmetro obrigatório ausente na lista.");
						break;

					case 11006:
						ExibeErro("Não existe o comando no protocolo.");
						break;

					case 11007:
						ExibeErro("Estado atual não permite a execução deste comando.");
						break;
						
					case 11008:
						ExibeErro("Sinalização indicando que comando \n aborta a impressão da segunda via.");
						break;

					case 11009:
						ExibeErro("Sinalização indicando que comando não possui retorno.");
						break;

					case 11010:
						ExibeErro("Tempo de execução esgotado.");
						break;

					case 11011:
						ExibeErro("Nome de registrador inválido.");
						break;

					case 11012:
						ExibeErro("Tipo de registrador inválido.");
						break;

					case 11013:
						ExibeErro("Tentativa de escrita em registrador de apenas leitura.");
						break;

					case 11014:
						ExibeErro("Tentativa de leitura em registrador de apenas escrita.");
						break;

					case 11015:
						ExibeErro("Comando recebido diferente do anterior no buffer de recepção.");
						break;

					case 11016:
						ExibeErro("Fila de comandos cheia.");
						break;

					case 11017:
						ExibeErro("Índice de registrador indexado fora dos limites.");
						break;

					case 11018:
						ExibeErro("Número de emissões do Logger foi \n excedido na Intervenção Técnica.");
						break;

					case 11019:
						ExibeErro("Divisão por 0 (zero) nas rotinas de BDC.");
						break;
						
					case 15001:
						ExibeErro("Comando aceito apenas em modo de Intervencao Técnica.");
						break;

					case 15002:
						ExibeErro("Comando não pode ser executado em modo \n de Intervenção Técnica.");
						break;

					case 15003:
						ExibeErro("Já existe MFD presente neste ECF.");
						break;

					case 15004:
						ExibeErro("Não existe MFD neste ECF.");
						break;

					case 15005:
						ExibeErro("Memória RAM do ECF não está consistente.");
						break;

					case 15006:
						ExibeErro("Memória fiscal não encontrada.");
						break;

					case 15007:
						ExibeErro("Dia já fechado. \n ECF bloqueado até o dia seguinte");
						break;

					case 15008:
						ExibeErro("Dia aberto.");
						break;

					case 15009:
						ExibeErro("Falta reducao Z.");
						break;

					case 15010:
						ExibeErro("Mecanismo impressor não selecionado.");
						break;

					case 15011:
						ExibeErro("Sem bobina de papel na estação de documento fiscal.");
						break;

					case 15012:
						ExibeErro("Tentativa de finalizar documento já encerrado.");
						break;

					case 15013:
						ExibeErro("Não há sinal de DTR.");
						break;

					case 15014:
						ExibeErro("Sem inscrições do usuário no ECF.");
						break;
						
					case 15015:
						ExibeErro("Sem dados do proprietário no ECF.");
						break;

					case 15016:
						ExibeErro("ECF encontra-se indevidamente em linha.");
						break;

					case 15017:
						ExibeErro("ECF não encontra-se em linha para executar o comando.");
						break;

					case 15018:
						ExibeErro("Mecanismo está indisponível para impressão.");
						break;
				}
			}
			catch {
				ExibeErro("ReturnBematec");
			}

			return _rt;
        }

        /// <summary>
        /// Turns the caller's tax-rate code into the two-character code sent with a sale: TA to TF
        /// become 00 to 05 in order, and I, N and F become II, NN and FF. Any other text, including
        /// null, matches no case and yields "".
        /// </summary>
        private string ConvertAliquota(string Tipo) {
			string _rt = "";
			try {
				switch(Tipo) {
					case "TA":
						_rt = "00";
						break;

					case "TB":
						_rt = "01";
						break;

					case "TC":
						_rt = "02";
						break;

					case "TD":
						_rt = "03";
						break;

					case "TE":
						_rt = "04";
						break;

					case "TF":
						_rt = "05";
						break;

					case "I":
						_rt = "II";
						break;

					case "N":
						_rt = "NN";
						break;

					case "F":
						_rt = "FF";
						break;
				}
			}
			catch {
				ExibeErro("ConvertAliquota");
			}

			return _rt;
        }

        /// <summary>
        /// Maps the numeric payment code to the payment name sent to the printer: 1 DINHEIRO, 2
        /// TICKET, 3 CHEQUE, 4 CARTAO, 5 OUTROS.
        /// </summary>
        private string ConvertFormaPGTO(int CodFormaPGTO) {
			string _rt = "";
			try {
				// Set before the switch so any code outside 1 to 5, such as 0 or 9, is sent as
				// DINHEIRO.
				_rt = "DINHEIRO";
				switch(CodFormaPGTO) {
					case 1:
						_rt = "DINHEIRO";
						break;

					case 2:
						_rt = "TICKET";
						break;

					case 3:
						_rt = "CHEQUE";
						break;

					case 4:
						_rt = "CARTAO";
						break;

					case 5:
						_rt = "OUTROS";
						break;
				}
			}
			catch {
				ExibeErro("ConvertFormaPGTO");
			}

			return _rt;
        }
        
        /// <summary>
        /// Cuts text to its first Tamanho characters; for example, a 40-character description with
        /// Tamanho 29 keeps characters 0 to 28. A null Texto throws at Length, which the calling
        /// try blocks turn into a logged failure.
        /// </summary>
        private string SetTamanho(string Texto, int Tamanho) {
        	// Garantir que o texto não exceda o tamanho passado
        	if(Texto.Length > Tamanho)
        		Texto = Texto.Substring(0,Tamanho);
        	return Texto;
        }

        /// <summary>
        /// Formats with two decimals and, when too long, keeps the rightmost Tamanho characters, so
        /// the integer part loses its leading digits: 123456789012.34 with Tamanho 14 is 15
        /// characters and becomes 23456789012.34. Unlike the three-argument overload, the decimal
        /// separator stays as the current culture writes it.
        /// </summary>
        private string SetTamanho(decimal Valor, int Tamanho) {
			string _rt = Valor.ToString("0.00");
			if(_rt.Length > Tamanho)
				_rt = _rt.Substring(_rt.Length - Tamanho, Tamanho);
			return _rt;
        }

        private string SetTamanho(decimal Valor, int Tamanho, int Digitos) {
			// Builds the custom format pattern: Digitos 3 gives "0.000", so 1.5 prints as 1.500.
			string _rt = "0.";
			for(int i = 1; i <= Digitos; i++) {
				_rt += "0";
			}
			
			// ToString rounds to the pattern's decimals, so 1.2345 with Digitos 3 gives 1.235.
			_rt = Valor.ToString(_rt);
			// Cuts from the left like the two-argument overload: 12345.678 with Tamanho 7 is
			// "12345.678", 9 characters, and becomes "345.678".
			if(_rt.Length > Tamanho)
				_rt = _rt.Substring(_rt.Length - Tamanho, Tamanho);

			// Runs after cutting, so a culture that writes a comma still sends a dot, as in
			// "1,500" becoming "1.500"; the replace does not change the length.
			_rt = _rt.Replace(",",".");

			return _rt;
        }

        /// <summary>
        /// Keeps the rightmost Tamanho digits: 123456 with Tamanho 4 gives 3456, and -12345 with
        /// Tamanho 4 gives 2345, losing the sign.
        /// </summary>
        private string SetTamanho(int Valor, int Tamanho) {
			string _rt = Valor.ToString();
			if(_rt.Length > Tamanho)
				_rt = _rt.Substring(_rt.Length - Tamanho, Tamanho);
			return _rt;
        }

        /// <summary>
        /// Parses with Convert.ToDateTime under the current culture and falls back to the current
        /// time when parsing throws, so bad input never raises.
        /// </summary>
        private DateTime ConvertDate(string sData) {
			DateTime rt = DateTime.Now;
			try {
				rt = System.Convert.ToDateTime(sData); 
			}	
			catch {
				rt = DateTime.Now;
			}
			return rt;
        }

        /// <summary>
        /// Returns 0 for text that Convert.ToInt32 rejects or that overflows, so 0 cannot be told
        /// apart from a failed parse.
        /// </summary>
        private int ConvertInt(string sInt) {
			int rt = 0;
			try {
				rt = System.Convert.ToInt32(sInt);
			}
			catch {
				rt = 0;
			}
			return rt;
        }

        /// <summary>
        /// Same fallback as ConvertInt: unparsable or overflowing text yields 0 instead of an
        /// exception.
        /// </summary>
        private decimal ConvertDecimal(string sDec) {
			decimal rt = 0;
			try {
				rt = System.Convert.ToDecimal(sDec);
			}
			catch {
				rt = 0;
			}
			return rt;
        }

        /// <summary>
        /// Adds up the non-fiscal totalizers: it asks for the comma-separated list of totalizer
        /// names, then reads each named value and adds it to TotOPNF. The result is false when the
        /// list read or the last failing value read reports a code other than 1, or when an
        /// exception occurs.
        /// </summary>
        private bool getTotalOperNaoFiscais()
        {
			bool rt = false;
			// Reset before any printer call, so a failed run leaves TotOPNF at 0 or at a partial
			// sum, never at the previous run's total.
			this.TotOPNF = 0;
			
			try {
				String[] String_Dados = new string[15];
				StringBuilder Strb_Dados = new StringBuilder(350);

				int _retorno = Elgin.Elgin_VerificaTotalizadoresNaoFiscaisMFD(Strb_Dados);
				// tenta encontrar o valor de nao fiscais lançado
				if(_retorno != 1)
				{
					int Ret = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref Ret, resp);
					rt = RetornoElgin(Ret);
				}
				else
				{
					// Replaces the default array with one entry per comma-separated name; "A, B,,"
					// gives four entries, two of them empty.
					String_Dados = Strb_Dados.ToString().Split(',');
					rt = true;
				}
					
				for (int X = 0; X < String_Dados.Length; X++)
				{
					// Trims both ends so names padded with spaces are sent bare, and entries that
					// are blank after trimming are skipped.
					string DescrTot = String_Dados[X].TrimEnd().TrimStart();
					
					if (!string.IsNullOrEmpty(DescrTot))
					{
						// A fresh buffer for each value read, so one totalizer's text does not
						// carry into the next.
						Strb_Dados = new StringBuilder(14);
						_retorno = Elgin.Elgin_ValorTotalizadorNaoFiscalMFD(DescrTot, Strb_Dados);
						
						if(_retorno != 1)
						{
							int Ret = 0;
							StringBuilder resp = new StringBuilder(1024);;
							
							Elgin.Elgin_RetornoImpressora(ref Ret, resp);
							rt = RetornoElgin(Ret);
						}
						else
						{
							// The value is read as an integer count of hundredths: a parsed 1500
							// and a parsed 250 add 15.00 and 2.50, for a TotOPNF of 17.50.
							decimal valor = ConvertValue.ToDecimal(Strb_Dados.ToString(), enmCalcType.Normal, 2) / 100;
							TotOPNF += valor;
						}
					}
				}
			}
			catch {
				ExibeErro("getTotalOperNaoFiscais");
				rt = false;
			}
			return rt;
        }

		//**************************************************************
        #region Rotinas Principais
		//**************************************************************
		public override bool KCMS_AbrirPorta(string porta)
		{
			bool _rt = false;
			int CodPorta = ConvertValue.ToInt(porta.Substring(3));
			
			try {
				// Verifica se existe a DLL
				if(!System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + "\\Elgin.dll")){
					// Only logs the missing library; execution still goes on to the open call.
					ExibeErro("Ausência da DLL do ECF");
				}
				int Ret = 0;
				Ret = Elgin.Elgin_AbrePortaSerial();
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					_rt = RetornoElgin(nError);
				}
				else
				{
					_rt = true;
				}
				
				// The line spacing is set only after a successful open, and its result replaces
				// the open result, so a failed spacing call makes the whole method return false.
				if(_rt)
				{
					_rt = RetornoElgin(Elgin.Elgin_LinhasEntreCupons(2));
				}
				
			}
			catch {
				ExibeErro("Erro ao Abrir a Porta ");
			}

			return _rt;
		}

		public override bool KCMS_FecharPorta(string porta) {
			bool rt = false;
			try{
				// Finaliza a porta de comunicação
				int Ret = 0;
				// Same result convention as every command: 1 is success, anything else is resolved
				// through Elgin_RetornoImpressora.
				Ret = Elgin.Elgin_FechaPortaSerial();
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					rt = RetornoElgin(nError);
				}
				else
				{
					rt = true;
				}
			}
			catch{
				ExibeErro("Erro ao Finalizar a DLL");
			}
			return rt;
		}

		//**************************************************************
		#endregion
		//**************************************************************
		
		//**************************************************************
        #region Rotinas de Status
		//**************************************************************
		
		public override bool KCMS_LerStatus(IT_ABS.DLL_IMP._Status Status, ref IT_ABS.DLL_IMP._RetornoStatus RetornoStatus) {
			// Every status query first reads the printer state, and that result becomes the return
			// value unless a branch below replaces it. RetornoStatus is written only when the
			// relevant call succeeds, so on failure or for an unhandled Status it keeps the
			// caller's value.
			try{
				bool _rt;

				int Ack = 0;
				int _ST1 = 0;
				int _ST2 = 0;

				_rt = RetornoElgin(Elgin.Elgin_VerificaEstadoImpressora(ref Ack, ref _ST1, ref _ST2));

				if(Status == IT_ABS.DLL_IMP._Status.ImpressoraOnLine)
                {
                    if (_rt)
                    {
                        string _ST1Bin = Kcms.Class.ConvertValue.IntToBinary(_ST1);

                        // Tests the second character from the end of the binary text of ST1; for
                        // ST1 = 2 the text "10" has '1' there and gives SIM, and ST1 = 1 gives
                        // "1", which fails the length check and gives NAO.
                        if (_ST1Bin.Length > 1 && _ST1Bin[_ST1Bin.Length - 2] == '1')
                            RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.SIM;
                        else
                            RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.NAO;
                    }
                }
                else if (Status == IT_ABS.DLL_IMP._Status.GavetaAberta)
                {
					int GAV;
					
					// The drawer query replaces the state query result, so a drawer query failure
					// returns false even when the printer state was read.
					_rt = RetornoElgin(Elgin.Elgin_VerificaEstadoGaveta(out GAV));
					
                    if (_rt)
                    {
                        // GAV 0 maps to GAVETA42 and any other value, not just 1, maps to
                        // GAVETA50.
                        if (GAV == 0)
                            RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.GAVETA42;
                        else
                            RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.GAVETA50;
                    }
                }
                else if (Status == IT_ABS.DLL_IMP._Status.MFD)
                {
                    if (_rt)
                    {
                        string _ST1Bin = Kcms.Class.ConvertValue.IntToBinary(_ST1);

                        // Tests the seventh character from the end of ST1's binary text; for ST1 =
                        // 64 the text "1000000" has '1' there and gives MFDBAIXA, while any value
                        // below 64 is too short and gives MFDOK.
                        if (_ST1Bin.Length > 6 && _ST1Bin[_ST1Bin.Length - 7] == '1')
                            RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.MFDBAIXA;
                        else
                            RetornoStatus = IT_ABS.DLL_IMP._RetornoStatus.MFDOK;
                    }
                }
				else if(Status == IT_ABS.DLL_IMP._Status.ReducaoZPendente)
				{
					int Retorno = 0;

					_rt = RetornoElgin(Elgin.Elgin_VerificaZPendente(out Retorno));

					if (_rt)
                    {
						// Zero means no pending reduction; any non-zero value reports SIM.
						RetornoStatus = Retorno == 0 ? IT_ABS.DLL_IMP._RetornoStatus.NAO : IT_ABS.DLL_IMP._RetornoStatus.SIM;
                    }
				}
				return _rt;
			}
			catch {
				// Any exception, including one from IntToBinary, returns false without logging.
				return false;
			}
        }
		
		public override bool KCMS_LerValor(IT_ABS.DLL_IMP._TipoValor TipoValor, ref decimal Valor) {
			// The buffer starts as six spaces, and after the call its text is parsed as the coupon
			// number.
			StringBuilder Resposta = new StringBuilder("      ");
			bool rt = false;

			// Only NrCupom is handled; any other TipoValor leaves Valor untouched and returns
			// false.
			switch(TipoValor) {
				case _TipoValor.NrCupom:
					rt = RetornoElgin(Elgin.Elgin_NumeroCupom(Resposta));
					try {
						// Parses under the current culture; text it rejects sets Valor to 0 while
						// rt still reflects the printer call.
						Valor = System.Convert.ToDecimal(Resposta.ToString());
					}
					catch {
						Valor = 0;
					}
					break;
			}
			return rt;
		}
		//**************************************************************
		#endregion
		//**************************************************************
		
		//**************************************************************
        #region Rotinas Diversas
		//**************************************************************
		public override bool KCMS_AbrirGaveta() {
			bool rt = false;
			try {
				// Same result convention as the other commands; the method has no other effect
				// besides logging.
				int Ret = Elgin.Elgin_AcionaGaveta();
				
				if (Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024); ;

					Elgin.Elgin_RetornoImpressora(ref nError, resp);

					rt = RetornoElgin(nError);
				}
				else
				{
					rt = true;
				}
			}
			catch {
				ExibeErro("Erro ao Abrir a Gaveta");
			}
			return rt;
		}

        public override bool KCMS_VerificaPapel(ref _RetornoStatus statusPapel)
        {
            // Reports MFDOK and success without asking the printer.
            statusPapel = _RetornoStatus.MFDOK;
            return true;
        }

        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial)
        {
            // Delegates with an empty address, so the three-argument overload stores "" in
            // Consumidor.Endereco.
            return KCMS_IdentificaConsumidor(CNPJ_CPF, RazaoSocial, "");
        }

		public override bool KCMS_Nfp(DateTime DtMovto)
		{
			bool _rt = false;
			try {
				// Same result convention as every command; the printer call takes no arguments.
				int Ret = Elgin.Elgin_RegistrosTipo60();
				
				if (Ret != 1) {
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024); ;

					Elgin.Elgin_RetornoImpressora(ref nError, resp);

					_rt = RetornoElgin(nError);
				}
				else {
					_rt = true;
				}
			}
			catch {
				ExibeErro("Erro ao emitir registros tipo 60");
			}

			return _rt;
		}
		//**************************************************************
		#endregion
		//**************************************************************
		

		//**************************************************************
        #region Rotinas de Cupom Fiscal
		//**************************************************************

		public override bool KCMS_AbrirCupom(ref int NrCupom)
		{
			bool _rt = false;
			try {
				decimal Valor = 0;
				
				// The document number comes from Consumidor, so KCMS_IdentificaConsumidor must run
				// first for a coupon to carry the customer's CPF or CNPJ.
				int Ret = Elgin.Elgin_AbreCupom(this.Consumidor.Cpf_Cnpj);
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					_rt = RetornoElgin(nError);
				}
				else
				{
					_rt = true;
				}
				// The coupon number is read even when opening failed, and the result of that read
				// does not affect _rt.
				KCMS_LerValor(IT_ABS.DLL_IMP._TipoValor.NrCupom, ref Valor);
				try
				{
					// Convert.ToInt32 on a decimal rounds to the nearest integer, with halves
					// going to the even neighbour, and overflow falls to 0.
					NrCupom = Convert.ToInt32(Valor);
				}
				catch
				{
					NrCupom = 0;
				}
			}
			catch {
			    ExibeErro("Erro ao Abrir o Cupom");
			}

			return _rt;
		}

		public override bool KCMS_VenderItem(string Codigo, string Descricao, string Aliquota, decimal Qtde, string Unidade, decimal VlrUntario, decimal VlrAdicional)
		{
			bool _rt = false;
			try {
				// formata os dados para o protocolo
				string Cod = this.SetTamanho(Codigo, 13);
				// The description is limited to 29 characters and the code, above, to 13.
				string Desc = this.SetTamanho(Descricao, 29);
				string IndicadorQtd = "";
				string QtdProtocolo = "";
				// Convert.ToInt16 rounds, so 2.0 gives 2 with a difference of 0 and is sent as
				// whole, while 1.5 rounds to 2, leaves 0.5 and is sent as fractional; a quantity
				// above 32767 throws and ends in the catch.
				if(((Convert.ToInt16(Qtde) - Qtde) == 0)) { // Venda Inteira
					IndicadorQtd = "I";
					// A whole quantity is formatted with no decimals and at most 4 characters, so
					// 12345 units would be cut to 2345.
					QtdProtocolo = this.SetTamanho(Qtde, 4, 0);
				}
				else { // Venda Fracionada
					IndicadorQtd = "F";
					// A fractional quantity is formatted with three decimals and at most 7
					// characters: 1.5 becomes 1.500.
					QtdProtocolo = this.SetTamanho(Qtde, 7, 3);
				}
					
				// An unknown tax-rate code becomes "", and the printer's reply to that then
				// decides the result.
				string Alq = this.ConvertAliquota(Aliquota);
				// The unit price uses the configured number of decimals from Cfg.NrCasasVlrUnit,
				// and the same count is passed to the call so the two agree.
				string VlrUnitario = this.SetTamanho(VlrUntario, 8, IT_ABS.Cfg.NrCasasVlrUnit);
				// The adjustment uses the two-decimal overload, so it keeps the culture's
				// separator rather than forcing a dot.
				string VlrAcresDesc = this.SetTamanho(VlrAdicional, 8);

				int Ret = Elgin.Elgin_VendeItem(Cod, Desc, Alq, IndicadorQtd, QtdProtocolo, IT_ABS.Cfg.NrCasasVlrUnit, VlrUnitario, "$", VlrAcresDesc);
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					_rt = RetornoElgin(nError);
				}
				else
				{
					_rt = true;
				}

			}			
			catch {
				ExibeErro("Erro ao Vender um Item");
			}

			return _rt;
		}

		public override bool KCMS_CancelarItem(int NrItem) {
			bool _rt = false;
			try{

			    // The item number is zero-padded to at least three digits: 7 becomes 007, while
			    // 1234 stays 1234.
			    int Ret = Elgin.Elgin_CancelaItemGenerico(NrItem.ToString("000"));
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					_rt = RetornoElgin(nError);
				}
				else
				{
					_rt = true;
				}

			}
			catch {
				ExibeErro("Erro ao Cancelar o Item");	
			}
			return _rt;
		}

		public override bool KCMS_FechamentoEspecial() {
			bool _rt = false;
			try{
				// Cancels the open coupon and, on success, cuts the paper; the cut's result is
				// logged through RetornoElgin but does not change the return value.
				int Ret = Elgin.Elgin_CancelaCupom();
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					_rt = RetornoElgin(nError);
				}
				else
				{
					_rt = true;
				}
				
				if(_rt)
				{
					RetornoElgin(Elgin.Elgin_AcionaGuilhotinaMFD(0));
				}
				
			}
			catch {
				ExibeErro("");
			}
			return _rt;
		}
		
		public override bool KCMS_TotalizarCupom(decimal VlrCompra,decimal VlrAdicional) {
			bool _rt = false;
			string TpAcrescDesc = "";
			string VlrEmitido = "";
			string AcrescDesc = "";
			
			// Verifica se foi informado algum valor de acrescimo/desconto
			if(VlrAdicional < 0) {
				decimal VlrAux = 0;
				
				// The discount is sent as a positive amount flagged D: -1234.5 becomes 1234.50
				// with the culture's group and decimal separators, for example 1,234.50 under
				// en-US.
				TpAcrescDesc = "D";
				VlrAux = VlrAdicional * -1;
				VlrEmitido = VlrAux.ToString("#,##0.00");
				AcrescDesc = "$";
			}
			else if (VlrAdicional > 0) {
				// A surcharge is flagged A with the same formatting; both flags use $ to mark an
				// absolute amount.
				TpAcrescDesc = "A";
				VlrEmitido = VlrAdicional.ToString("#,##0.00");
				AcrescDesc = "$";
			}
			
		    try{
			    // When VlrAdicional is 0, all three strings stay empty and the coupon is totalled
			    // with no adjustment.
			    int Ret = Elgin.Elgin_IniciaFechamentoCupom(TpAcrescDesc, AcrescDesc, VlrEmitido);
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					_rt = RetornoElgin(nError);
				}
				else
				{
					_rt = true;
				}
		    }
		    catch {
		        ExibeErro("Erro ao Totalizar Cupom");
		    }
			return _rt;
		}

		public override bool KCMS_PagandoCupom(decimal VlrPago,int FormaPGTO) {
			bool _rt = false;
			try{
				// Marca qual foi a ultima forma de pagameto escolhida e o valor a ser emitido
				this.UltimoPGTO.CodForma = FormaPGTO;				
				this.UltimoPGTO.VlrCompra = VlrPago;

			    // The amount keeps at most 14 characters from the right, and the payment name is
			    // cut to 16 characters.
			    string Valor = this.SetTamanho(VlrPago, 14);
			    string Desc = this.SetTamanho(this.ConvertFormaPGTO(FormaPGTO), 16);
				
				// The name, not the numeric code, is what selects the payment, so a code outside 1
				// to 5 pays as DINHEIRO.
				int Ret = Elgin.Elgin_EfetuaFormaPagamento(Desc, Valor);
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					_rt = RetornoElgin(nError);
				}
				else
				{
					_rt = true;
				}

			}
			catch {
				ExibeErro("Erro ao inserir um valor no cupom");   
			}
			return _rt;
		}

		public override bool KCMS_FecharCupom(List<string> MensagemPromocional) {
			bool _rt = false;
			try{
				string clicheUsuario = "";
				// Carrega as mensagens configuradas
				clicheUsuario += base.KCMS_getInfoSup();
				// Carrega as mensagens passadas na rotina
				for(int i = 0;i < MensagemPromocional.Count; i++) {
					try {
						// Each promotional message ends with a newline, so three messages add
						// three lines after the text from KCMS_getInfoSup.
						clicheUsuario += MensagemPromocional[i] + "\n";
					}
					catch { }
				}

				// The footer text is printed as the coupon closes; a null list throws at Count and
				// ends in the outer catch.
				int Ret = Elgin.Elgin_TerminaFechamentoCupom(clicheUsuario);
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					_rt = RetornoElgin(nError);
				}
				else
				{
					_rt = true;
				}
				
				if(_rt)
				{
					// The paper is cut only after a successful close, and the cut does not affect
					// the result.
					RetornoElgin(Elgin.Elgin_AcionaGuilhotinaMFD(0));
				}
				
			}
			catch {
				ExibeErro("Erro ao Fechar o Cupom");   
			}
			return _rt;
		}

		public override bool KCMS_CancelarCupom() {
			bool rt = false;

			// Starts by reversing the linked non-fiscal document with the stored consumer data;
			// the path taken depends on whether that step succeeds.
			int Ret = Elgin.Elgin_EstornoNaoFiscalVinculadoMFD(this.Consumidor.Cpf_Cnpj, this.Consumidor.Nome, this.Consumidor.Endereco);
			
			if(Ret != 1)
			{
				int nError = 0;
				StringBuilder resp = new StringBuilder(1024);;
				
				Elgin.Elgin_RetornoImpressora(ref nError, resp);
				
				// Only error 8067 falls back to cancelling the coupon directly.
				if(nError == 8067)
				{
					// COO invalido, cancela o cupom
					Ret = Elgin.Elgin_CancelaCupom();
					if(Ret != 1)
					{
						int nError2 = 0;
						StringBuilder resp2 = new StringBuilder(1024);;
						
						Elgin.Elgin_RetornoImpressora(ref nError2, resp2);
						
						rt = RetornoElgin(nError2);
					}
					else
					{
						rt = true;
					}
				}
				
			}
			else
			{
				// fecha o comprovante vinculado
				Ret = Elgin.Elgin_FechaComprovanteNaoFiscalVinculado();
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					rt = RetornoElgin(nError);
				}
				else
				{
					// cancela o cupom fiscal
					Ret = Elgin.Elgin_CancelaCupom();
					if(Ret != 1)
					{
						int nError = 0;
						StringBuilder resp = new StringBuilder(1024);;
						
						Elgin.Elgin_RetornoImpressora(ref nError, resp);
						
						rt = RetornoElgin(nError);
					}
					else
					{
						rt = true;
					}
				}
			}
			
			// The paper cut runs only when the chosen path ended in success.
			if(rt == true)
			{
				RetornoElgin(Elgin.Elgin_AcionaGuilhotinaMFD(0));
			}
				
			return rt;
        }

		public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom) {
			// Delegates with one instalment to the three-argument overload.
			return KCMS_EmitirDocVinculado(Linhas, NrCupom, 1);
		}

		public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom, int NrParcelas) {
			// The lines are printed through the management-report routine, so the output is a
			// management report.
			return KCMS_EmitirRelatGerencial(Linhas);
		}
		//**************************************************************
		#endregion
		//**************************************************************


		//**************************************************************
		#region Rotinas de Não Fiscal
		//**************************************************************
		public override bool KCMS_EmitirRelatGerencial(List<string> Linhas)
		{
			bool rt = false;
			try
			{
				// Opens the report; a failed open is logged but the method still tries to print
				// and close.
				int Ret = Elgin.Elgin_AbreRelatorioGerencial();
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024); ;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					rt = RetornoElgin(nError);
				}
				else
				{
					rt = true;
				}
				
				if(!rt)
				{
					ExibeErro("Erro ao Abrir o Relatório Gerencial");
				}

				string Linha = "";
				for(int i = 0; i < Linhas.Count; i++) {
					if(Linhas[i] != null) {
						if(Linhas[i] != "") {
							// Each non-empty line goes through ConvertValue.ToString with width 48
							// before it joins the pending batch; null and empty entries add
							// nothing.
							Linha += ConvertValue.ToString(Linhas[i], 48);
						}
					}
					// The pending text is sent whenever the index is a multiple of 9, then
					// cleared, so each send carries the lines gathered since the last one.
					if((i % 9) == 0){
						if(Linha != ""){
							Ret = Elgin.Elgin_RelatorioGerencial(Linha);
							
							if(Ret != 1)
							{
								int nError = 0;
								StringBuilder resp = new StringBuilder(1024); ;
								
								Elgin.Elgin_RetornoImpressora(ref nError, resp);
								
								rt = RetornoElgin(nError);
							}
							else
							{
								rt = true;
							}
							
							if(!rt) {
								ExibeErro("Erro ao Emitir a Linha" + Linha + " no Relatório Gerencial");
							}
							Linha = "";
						}
					}
				}

				// Sends whatever lines are left after the loop, so the last lines are printed even
				// when the count does not land on a batch boundary.
				if(Linha != "") {
					Ret = Elgin.Elgin_RelatorioGerencial(Linha);
							
					if(Ret != 1)
					{
						int nError = 0;
						StringBuilder resp = new StringBuilder(1024); ;
						
						Elgin.Elgin_RetornoImpressora(ref nError, resp);
						
						rt = RetornoElgin(nError);
					}
					else
					{
						rt = true;
					}
					
					if(!rt) {
						ExibeErro("Erro ao Emitir a Linha" + Linha + " no Relatório Gerencial");
					}
				}

				// The close result becomes the return value, replacing any earlier line failure.
				Ret = Elgin.Elgin_FechaRelatorioGerencial();
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024); ;

					Elgin.Elgin_RetornoImpressora(ref nError, resp);

					rt = RetornoElgin(nError);
				}
				else
				{
					rt = true;
				}

				if(!rt)
				{
					ExibeErro("Erro ao Fechar o Relatório Gerencial");
				}
				else
				{
					// The paper is cut only after a successful close.
					RetornoElgin(Elgin.Elgin_AcionaGuilhotinaMFD(0));
				}

			}
			catch
			{
				ExibeErro("KCMS_EmitirRelatGerencial");
			}

			return rt;
		}

		//**************************************************************
		#endregion
		//**************************************************************
		
		//**************************************************************
		#region Rotinas de Redução Z
		//**************************************************************
		public override bool KCMS_MapaResumo(ref ClsSerializar.MapaResumo MP)
		{
			// Builds the daily summary from three printer reads: two reports read back from the
			// same text file and the comma-separated data of the last reduction. Values are then
			// taken from fixed lines and fixed columns, and any missing line or short line returns
			// false through the inner catch.
			bool rt = false;
			try
			{
				List<string> Retorno60 = new List<string>();
				List<string> Retorno63 = new List<string>();
		
				// busca os registros de movimento diario
				int Ret = Elgin.Elgin_RelatorioTipo60Mestre();
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					rt = RetornoElgin(nError);
				}
				else
				{
					// Both reports are read from this same path, so each read must stay right
					// after its own command.
					Files.Read("c:\\RETORNO.txt", ref Retorno60);
				}
					
				// busca o mapa resumo
				Ret = Elgin.Elgin_MapaResumo();
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					rt = RetornoElgin(nError);
				}
				else
				{
					Files.Read("c:\\RETORNO.txt", ref Retorno63);
				}

				// Removes blank lines and steps the index back so the entry that shifted into
				// place is checked too: ["a","","","b"] removes index 1 twice and ends as
				// ["a","b"].
				for(int i = 0;i < Retorno60.Count;i++) {
					if(ConvertValue.ToString(Retorno60[i]).Trim() == "") {
						Retorno60.RemoveAt(i);
						i--;
					}
				}
				
				for(int i = 0;i < Retorno63.Count;i++) {
					if(ConvertValue.ToString(Retorno63[i]).Trim() == "") {
						Retorno63.RemoveAt(i);
						i--;
					}
				}

				decimal groB = 0;

				StringBuilder Resposta = new StringBuilder(1300); 
				Ret = Elgin.Elgin_DadosUltimaReducaoMFD(Resposta);
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					rt = RetornoElgin(nError);
				}
				else
				{
					String[] RetDadosReducao = Resposta.ToString().Split(',');
					
					// bruto
					groB = ConvertValue.ToDecimal(RetDadosReducao[25], enmCalcType.Normal, 2) / 100;
					
					// Stored on the instance rather than in locals, so they reach
					// PreencheMapaResumo together with TotOPNF.
					this.CancelamentoNF = ConvertValue.ToDecimal( RetDadosReducao[32], enmCalcType.Normal, 2) / 100;
					this.DescontoNF = ConvertValue.ToDecimal( RetDadosReducao[33], enmCalcType.Normal, 2) / 100;
					this.AcrescimoNF = ConvertValue.ToDecimal( RetDadosReducao[34], enmCalcType.Normal, 2) / 100;
				}
					
				// Each value keeps these defaults only until the inner try fills it; the inner
				// catch returns before they are used.
				DateTime Dt_Movimento = DateTime.Now;
				int NrEcf = 0;
				int CooInicial=0;
				int CooFinal=0;
				int TotCupFiscal=0;
				int TotCupCancel=0;
				int CooCancelada=0;
				decimal GTDiferenca=0;
				decimal GranTotalFinal=0;
				decimal GranTotalInicial=0;
				decimal ValDeskCupFiscal=0;
				decimal ValAcrCupFiscal=0;
				decimal ValorNTRegistradoFiscal=0;
				decimal ValorISSNF=0;
				decimal ValCancCupFiscal=0;
				decimal ValDeskSubTotCupFiscal=0;
				decimal SubsTributariaICMS=0;
				decimal ValCancSubTotCupFiscal=0;
				decimal ValorLancamentoGerencial=0;
				decimal ICMSAliq=0;
				decimal ICMSIsenAliq=0;
				decimal ICMSNAliq=0;
				decimal ICMSSobreAliq=0;
				decimal ReducaoICMSAliq=0;
				decimal AcrescimoICMSAliq=0;
				decimal CancelamentoICMSAliq=0;
				decimal ValorTroco=0;
				decimal ValorSangria=0;
				decimal ValorSuprimento=0;
				decimal ValorConfRedZAnt=0;
				decimal ValorEntrada=0;
				decimal ValorConferencia=0;
				
				try
				{
					// Each Retorno60 value is the text after column 27 of a fixed line; a list
					// shorter than twelve lines, or a line shorter than 27 characters, throws.
					Dt_Movimento = ConvertValue.ToDateTime((Retorno60[2].Substring(27,(Retorno60[2].Length-27))));
					NrEcf = ConvertValue.ToInt((Retorno60[4].Substring(27,(Retorno60[4].Length-27))).Trim());
					CooInicial = ConvertValue.ToInt((Retorno60[8].Substring(27,(Retorno60[8].Length-27))).Trim());
					// Pre-filled buffer passed by reference; its text after the call is parsed as
					// the cancelled-coupon count.
					string Buff = "0000";
					Elgin.Elgin_NumeroCuponsCancelados(ref Buff);
					CooCancelada = ConvertValue.ToInt(Buff);;
					string strAux = (Retorno60[9].Substring(27,(Retorno60[9].Length-27))).Trim();
					// Parsed as a decimal, turned back into text, then into an integer, so
					// zero-padded text such as 000123 ends as 123.
					CooFinal = ConvertValue.ToInt(ConvertValue.ToDecimal(strAux).ToString());
					strAux = (Retorno60[6].Substring(27,(Retorno60[6].Length-27))).Trim();
					TotCupFiscal = ConvertValue.ToInt(ConvertValue.ToDecimal(strAux).ToString());
					strAux = (Retorno60[7].Substring(27,(Retorno60[7].Length-27))).Trim();
					TotCupCancel = ConvertValue.ToInt(ConvertValue.ToDecimal(strAux).ToString());
					// Retorno63 values start after column 26 instead, and the list must reach
					// index 26 or the read throws.
					GranTotalInicial = ConvertValue.ToDecimal((Retorno63[2].Substring(26,(Retorno63[2].Length-26))).Trim());
					strAux = (Retorno60[11].Substring(27,(Retorno60[11].Length-27))).Trim();
					GranTotalFinal =ConvertValue.ToDecimal(strAux);
					// The difference between the final and initial totals: 1500.00 final and
					// 1000.00 initial give 500.00.
					GTDiferenca = GranTotalFinal - GranTotalInicial;

					ValDeskCupFiscal = ConvertValue.ToDecimal(Retorno63[4].Substring(26).Trim());
					
					ValAcrCupFiscal = ConvertValue.ToDecimal(Retorno63[6].Substring(26).Trim());
					
					ValorNTRegistradoFiscal = ConvertValue.ToDecimal(Retorno63[3].Substring(26).Trim());;

					ValorISSNF = ConvertValue.ToDecimal(Retorno63[8].Substring(26).Trim());;
					
					ValCancCupFiscal = ConvertValue.ToDecimal(Retorno63[9].Substring(26).Trim());;
					
					ValDeskSubTotCupFiscal = ConvertValue.ToDecimal(Retorno63[10].Substring(26).Trim());
					SubsTributariaICMS = ConvertValue.ToDecimal(Retorno63[11].Substring(26).Trim());;
					ValCancSubTotCupFiscal = ConvertValue.ToDecimal(Retorno63[12].Substring(26).Trim());
					ValorLancamentoGerencial = ConvertValue.ToDecimal(Retorno63[13].Substring(26).Trim());
					ICMSAliq = ConvertValue.ToDecimal(Retorno63[14].Substring(26).Trim());;
					ICMSIsenAliq = ConvertValue.ToDecimal(Retorno63[15].Substring(26).Trim());;
					ICMSNAliq = ConvertValue.ToDecimal(Retorno63[16].Substring(26).Trim());;
					ICMSSobreAliq = ConvertValue.ToDecimal(Retorno63[17].Substring(26).Trim());;
					ReducaoICMSAliq = ConvertValue.ToDecimal(Retorno63[18].Substring(26).Trim());;
					AcrescimoICMSAliq = ConvertValue.ToDecimal(Retorno63[19].Substring(26).Trim());;
					CancelamentoICMSAliq = ConvertValue.ToDecimal(Retorno63[20].Substring(26).Trim());;
					ValorTroco = ConvertValue.ToDecimal(Retorno63[21].Substring(26).Trim());
					ValorSangria = ConvertValue.ToDecimal(Retorno63[22].Substring(26).Trim());
					ValorSuprimento = ConvertValue.ToDecimal(Retorno63[23].Substring(26).Trim());
					ValorConfRedZAnt = ConvertValue.ToDecimal(Retorno63[24].Substring(26).Trim());
					ValorEntrada = ConvertValue.ToDecimal(Retorno63[25].Substring(26).Trim());
					ValorConferencia = ConvertValue.ToDecimal(Retorno63[26].Substring(26).Trim());
				}
				catch (System.Exception)
				{
                    // Returns false with no log entry, so a parse failure and a short report look
                    // the same to the caller.
                    return false;
				}

				// The return value comes from PreencheMapaResumo, and TotOPNF is whatever
				// getTotalOperNaoFiscais last computed.
				rt = MP.PreencheMapaResumo(Dt_Movimento,NrEcf,CooInicial,CooFinal,TotCupFiscal,TotCupCancel,CooCancelada,
				                           GTDiferenca,GranTotalFinal,GranTotalInicial,ValDeskCupFiscal,ValAcrCupFiscal,
				                           ValorNTRegistradoFiscal,ValorISSNF,ValCancCupFiscal,ValDeskSubTotCupFiscal,
				                           SubsTributariaICMS,ValCancSubTotCupFiscal,ValorLancamentoGerencial,
				                           ICMSAliq,ICMSIsenAliq,ICMSNAliq,ICMSSobreAliq,ReducaoICMSAliq,
				                           AcrescimoICMSAliq,CancelamentoICMSAliq,ValorTroco,ValorSangria,
				                           ValorSuprimento,ValorConfRedZAnt,ValorEntrada,ValorConferencia,
				                           groB,this.TotOPNF,this.AcrescimoNF, this.DescontoNF,
				                           this.CancelamentoNF);
			}
			catch
			{
				ExibeErro("KCMS_MapaResumo");
			}
			return rt;
		}

		public override bool KCMS_LeituraX()
		{
			// Faz a leitura X da impressora
			bool _rt = false;
			try{
				// Prints the X reading and, on success, cuts the paper; the cut does not affect
				// the result.
				int Ret = Elgin.Elgin_LeituraX();

				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024); ;

					Elgin.Elgin_RetornoImpressora(ref nError, resp);

					_rt = RetornoElgin(nError);
				}
				else
				{
					_rt = true;
				}
				if(_rt)
				{
					RetornoElgin(Elgin.Elgin_AcionaGuilhotinaMFD(0));
				}
			}
			catch {
				ExibeErro("Erro ao Emitir a Leitura X");
			}
			return _rt;
		}

		public override bool KCMS_ReducaoZ(DateTime DataHora, ref ClsSerializar.MapaResumo MP)
		{
			// Fecha o mapa resumo na ECF
			bool _rt = false;
			try{
				// Runs before the reduction so TotOPNF holds the non-fiscal totals read at that
				// moment; its own result is not checked.
				this.getTotalOperNaoFiscais();

				// Custom date and time patterns; the / in the date pattern is written as the
				// current culture's date separator.
				string Data = DataHora.ToString("dd/MM/yyyy");
				string Hora = DataHora.ToString("HH:mm:ss");

				int Ret = Elgin.Elgin_ReducaoZ(Data, Hora);
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024); ;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					_rt = RetornoElgin(nError);
				}
				else
				{
					_rt = true;
				}

                if (_rt)
                {
					// The summary is built only after a successful reduction, and its result does
					// not change the value returned here.
					this.KCMS_MapaResumo(ref MP);

					RetornoElgin(Elgin.Elgin_AcionaGuilhotinaMFD(0));
                }
			}
			catch {
				ExibeErro("KCMS_ReducaoZ");
			}
			return _rt;
		}
		//**************************************************************
		#endregion
		//**************************************************************


		//**************************************************************
		#region Rotinas de Suprimento/Sangria/Contra-Vale
		//**************************************************************

		public override bool KCMS_Sangria(decimal Valor)
		{
			bool _rt = false;
			try{
				// The amount keeps at most 14 characters from the right, in the two-decimal format
				// of the current culture.
				string VlrEmitido = this.SetTamanho(Valor,14);				
				int Ret = Elgin.Elgin_Sangria(VlrEmitido);
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024); ;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					_rt = RetornoElgin(nError);
				}
				else
				{
					_rt = true;
				}
	
				if(_rt)
				{
					RetornoElgin(Elgin.Elgin_AcionaGuilhotinaMFD(0));
				}
	
			}
			catch {
				ExibeErro("KCMS_Sangria");
			}
			return _rt;
		}
	
		public override bool KCMS_Suprimento(decimal Valor)
		{
			// Recebe um valor de entrada de caixa
			bool _rt = false;
			try{
				string VlrEmitido = this.SetTamanho(Valor,14);
				// Registers the entry as a non-fiscal receipt with the fixed code "02" and the
				// payment name Dinheiro.
				int Ret = Elgin.Elgin_RecebimentoNaoFiscal("02", VlrEmitido, "Dinheiro");
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024); ;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					_rt = RetornoElgin(nError);
				}
				else
				{
					_rt = true;
				}
				
				if(_rt)
				{
					RetornoElgin(Elgin.Elgin_AcionaGuilhotinaMFD(0));
				}
				
			}
			catch {
				ExibeErro("KCMS_Suprimento");
			}
			return _rt;
		}

		public override bool KCMS_ContraVale(decimal Valor) {
		    // Rotina para emitir o contra-vale
			bool rt = false;
			try {
				// Same receipt call as KCMS_Suprimento but with code "03", and the amount uses
				// group separators instead of SetTamanho.
				int Ret = Elgin.Elgin_RecebimentoNaoFiscal("03", Valor.ToString("#,##0.00"), "Dinheiro");
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024); ;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					rt = RetornoElgin(nError);
				}
				else
				{
					rt = true;
				}

				if(rt)
				{
					RetornoElgin(Elgin.Elgin_AcionaGuilhotinaMFD(0));
				}

			}
			catch {
				ExibeErro("Erro ao Emitir um Contra-Vale");
			}
			return rt;
		}

		//**************************************************************
		#endregion
		//**************************************************************


		//**************************************************************
		#region Rotinas de Cheques
		//**************************************************************
		public override bool KCMS_AutenticarDocumento(string TextoAutenticacao)
		{
            // Returns success without any printer call.
            return true;
		}
	
		public override bool KCMS_ImpressaoDeCheque(string NumeroBanco, string Valor, string Favorecido, string Cidade, string Mensagem)
		{
            // Returns success without any printer call.
            return true;
		}

		//**************************************************************
		#endregion
		//**************************************************************
		
		//**************************************************************
		#region Totalizadores Não Fiscais
		//**************************************************************
		
        public override List<string> KCMS_GetTotalizadoresNaoFiscais()
        {
			bool rt = false;
            // Empty on failure, so callers cannot tell a failed read from a printer with no
            // totalizers.
            List<string> descrTotalizador = new List<string>();

			try {
				StringBuilder Strb_Dados = new StringBuilder(350);

				int _retorno = Elgin.Elgin_VerificaTotalizadoresNaoFiscaisMFD(Strb_Dados);
				
				// tenta encontrar o valor de nao fiscais lançado
				if(_retorno != 1)
				{
					int Ret = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref Ret, resp);
					rt = RetornoElgin(Ret);
				}
				else
				{
                    // Names are added exactly as split, spaces included, unlike
                    // getTotalOperNaoFiscais, which trims them.
                    descrTotalizador.AddRange(Strb_Dados.ToString().Split(','));
					rt = true;
				}
			}
			catch {
				ExibeErro("getTotalOperNaoFiscais");
				rt = false;
			}
            return descrTotalizador;
        }        
       
        public override bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, string formaPagto)
        {
            // Returns success without any printer call.
            return true;
        }

        public override bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, int idFormaPagamento)
        {
            // Returns success without any printer call.
            return true;
        }

		//**************************************************************
		#endregion
		//**************************************************************
    

        #region "KCMS_IdentificaConsumidor"

        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial, string Endereco)
        {
            try
            {
                // Stores the consumer data read later by KCMS_AbrirCupom, KCMS_CancelarCupom and
                // KCMS_AbrirRecebimentoNaoFiscal, so it must run before those to take effect.
                this.Consumidor.Cpf_Cnpj = CNPJ_CPF;
                this.Consumidor.Nome = RazaoSocial;
                this.Consumidor.Endereco = Endereco;

                return true;
            }
            catch
            {
                ExibeErro("Erro ao Identificar Consumidor");
                return false;
            }
        }

        #endregion

		#region "KCMS_AbrirRecebimentoNaoFiscal"

		public override bool KCMS_AbrirRecebimentoNaoFiscal()
		{
			bool rt = false;
			try {

				// Opens the receipt with the consumer data stored by KCMS_IdentificaConsumidor.
				int Ret = Elgin.Elgin_AbreRecebimentoNaoFiscalMFD(this.Consumidor.Cpf_Cnpj, this.Consumidor.Nome, this.Consumidor.Endereco);
				
				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					rt = RetornoElgin(nError);
				}
				else
				{
					rt = true;
				}
			}
			catch {
				ExibeErro("KCMS_AbrirRecebimentoNaoFiscal");
			}
			return rt;
		}
		#endregion

		#region "KCMS_DescontoAcrescimoRecebimentoNaoFiscal"
		public override bool KCMS_DescontoAcrescimoRecebimentoNaoFiscal(int Indice_do_Totalizador_Nao_Fiscal, enmTipoDescontoAcrescimo Acresc_ou_Desc, enmTipoValorPercentual Tipo_Acresc_Desc, decimal Valor_Acresc_Desc, decimal Valor_Recebimento)
		{
			bool rt = false;
			try {
				string Valor = this.SetTamanho(Valor_Recebimento, 14);

				// Registers the amount first; the adjustment is sent only if this succeeds, so a
				// failure here skips it.
				int Ret = Elgin.Elgin_EfetuaRecebimentoNaoFiscalMFD(Indice_do_Totalizador_Nao_Fiscal.ToString(), Valor);

				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					rt = RetornoElgin(nError);
				}
				else
				{
					// Uses the first character of the enum member's name as the flag sent to the
					// printer.
					string AccCamp = Acresc_ou_Desc.ToString().Substring(0,1);
					// Valor maps to $ for an absolute amount, and every other member maps to %.
					string TpAcrescCamp = Tipo_Acresc_Desc == enmTipoValorPercentual.Valor ?  "$" : "%";

					// The amount is sent with plain ToString, so it carries the current culture's
					// separator and all stored decimals.
					Ret = Elgin.Elgin_AcrescimoDescontoSubtotalRecebimentoMFD(AccCamp, TpAcrescCamp, Valor_Acresc_Desc.ToString());
					
					if(Ret != 1)
					{
						int nError = 0;
						StringBuilder resp = new StringBuilder(1024); ;
						
						Elgin.Elgin_RetornoImpressora(ref nError, resp);
						
						rt = RetornoElgin(nError);
					}
					else
					{
						rt = true;
					}
				}
			}
			catch {
				ExibeErro("KCMS_DescontoAcrescimoRecebimentoNaoFiscal");
			}
			return rt;
		}
		#endregion

		#region KCMS_PagarRecebimentoNaoFiscal
		public override bool KCMS_PagarRecebimentoNaoFiscal(string Descricao_da_Forma_Pagamento, decimal Valor_da_Forma_Pagamento, string Texto_Livre)
		{
			bool rt = false;
			try {
				// The payment name is passed through unchanged and the amount with plain ToString,
				// unlike KCMS_PagandoCupom, which maps codes to names and limits widths.
				int Ret = Elgin.Elgin_EfetuaFormaPagamento(Descricao_da_Forma_Pagamento, Valor_da_Forma_Pagamento.ToString());

				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024); ;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					rt = RetornoElgin(nError);
				}
				else
				{
					rt = true;
				}
			}
			catch {
				ExibeErro("KCMS_PagarRecebimentoNaoFiscal");
			}
			return rt;
		}
		#endregion

		#region "KCMS_FecharRecebimentoNaoFiscal"
		public override bool KCMS_FecharRecebimentoNaoFiscal(string Mensagem)
		{
			bool rt = false;
			try {
				// Closes the receipt with the given message through the same call that closes a
				// coupon, but does not cut the paper afterwards.
				int Ret = Elgin.Elgin_TerminaFechamentoCupom(Mensagem);

				if(Ret != 1)
				{
					int nError = 0;
					StringBuilder resp = new StringBuilder(1024);;
					
					Elgin.Elgin_RetornoImpressora(ref nError, resp);
					
					rt = RetornoElgin(nError);
				}
				else
				{
					rt = true;
				}

			}
			catch {
				ExibeErro("KCMS_FecharRecebimentoNaoFiscal");
			}
			return rt;
		}
		#endregion
		
		public override bool KCMS_CancelarCupomNF()
		{
			// Uses the fiscal coupon cancellation path, including its 8067 fallback and paper cut.
			return this.KCMS_CancelarCupom();
		}			

	}
}
