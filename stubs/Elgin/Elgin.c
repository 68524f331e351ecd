/* Stand-in do Elgin.dll, o driver nativo da impressora fiscal (ECF) Elgin que IT_ELG1E chama.
 * Não é o driver do fabricante: é uma impressora só, em memória, para um processo, com apenas as
 * funções que IT_ELG1E.cs chama e as assinaturas de src/IT_ELG1E/Elgin.cs.
 * Cada função devolve 1 quando feita; falhando devolve 0 (-1 com a porta fechada) e guarda o código
 * que Elgin_RetornoImpressora entrega, da tabela do próprio driver (RetornoElgin).
 * O que a impressora imprimiria vai para a saída padrão; os relatórios vão para c:\RETORNO.txt
 * na pasta onde o programa roda. Construído como libElgin.so pelo build (stubs/Elgin/Elgin.targets). */
#include <ctype.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define NUMERO_ECF 1
#define MAX_ITENS 999
#define NAO_FISCAIS 4
#define ARQUIVO_RETORNO "c:\\RETORNO.txt"

typedef long long centavos;

enum { LIVRE, CUPOM, RECEBIMENTO, GERENCIAL };

static const char *formas[] = { "DINHEIRO", "TICKET", "CHEQUE", "CARTAO", "OUTROS" };
static const char *nao_fiscais[NAO_FISCAIS] = { "SANGRIA", "SUPRIMENTO", "CONTRA-VALE", "RECEBIMENTO" };
/* grupos de alíquota: 00 a 05, II, NN, FF */
static const char *aliquotas[] = { "00", "01", "02", "03", "04", "05", "II", "NN", "FF" };

struct dia {
	time_t inicio;	/* início do movimento do dia; 0 sem movimento */
	int coo_inicial, coo_final, cupons, cancelados, numero;
	centavos aliquota[9], descontos, acrescimos, cancelamentos, troco;
	centavos nf_cancelamentos, nf_descontos, nf_acrescimos, totalizador[NAO_FISCAIS];
	centavos gt_inicial, gt_final;
	char data[11], hora[9];
};

static struct dia dia, ultima;	/* o dia em curso e a última Redução Z */
static int porta_aberta, erro, coo, gaveta, reducoes;
static int documento = LIVRE, totalizado, ultimo_cupom;
static centavos gt, ajuste, pago, ultimo_total;
static struct { centavos total; int totalizador, cancelado; } itens[MAX_ITENS];
static int n_itens;

#define PORTA if(!porta_aberta) return falha(-1)

static int falha(int codigo) {
	erro = codigo;
	return codigo == -1 ? -1 : 0;
}

static int feito(void) {
	erro = 0;
	return 1;
}

static const char *txt(const char *s) {
	return s ? s : "";
}

static void imprime(const char *formato, ...) {
	va_list args;
	va_start(args, formato);
	vprintf(formato, args);
	va_end(args);
	printf("\n");
	fflush(stdout);
}

/* "12,50" e "1.234,56" têm a vírgula decimal; "5.50" e "1.500", o ponto */
static long long milesimos(const char *s) {
	long long v = 0;
	int casas = -1, negativo = 0;
	char decimal = strchr(txt(s), ',') ? ',' : '.';
	for(s = txt(s); *s; s++) {
		if(*s == '-')
			negativo = 1;
		else if(*s == decimal)
			casas = 0;
		else if(isdigit((unsigned char)*s) && casas < 3) {
			v = v * 10 + (*s - '0');
			if(casas >= 0)
				casas++;
		}
	}
	for(casas = casas < 0 ? 0 : casas; casas < 3; casas++)
		v *= 10;
	return negativo ? -v : v;
}

static centavos valor(const char *s) {
	centavos m = milesimos(s);
	return (m + (m < 0 ? -5 : 5)) / 10;
}

static const char *reais(centavos c) {
	static char buffers[8][32];
	static int i;
	char *b = buffers[i++ % 8];
	sprintf(b, "%s%lld,%02lld", c < 0 ? "-" : "", llabs(c) / 100, llabs(c) % 100);
	return b;
}

static int procura(const char **nomes, int n, const char *nome) {
	for(int i = 0; i < n; i++)
		if(strcasecmp(nomes[i], txt(nome)) == 0)
			return i;
	return -1;
}

static int totalizador(const char *indice) {
	int i = atoi(txt(indice));
	return i >= 1 && i <= NAO_FISCAIS ? i - 1 : -1;
}

static centavos subtotal(void) {
	centavos s = 0;
	for(int i = 0; i < n_itens; i++)
		if(!itens[i].cancelado)
			s += itens[i].total;
	return s;
}

static int dia_do_ano(time_t t) {
	struct tm *m = localtime(&t);
	return (m->tm_year + 1900) * 1000 + m->tm_yday;
}

/* Cada documento soma um ao COO; o primeiro do dia abre o movimento */
static void documento_novo(int tipo, const char *titulo) {
	coo++;
	if(!dia.inicio) {
		dia.inicio = time(NULL);
		dia.coo_inicial = coo;
	}
	documento = tipo;
	totalizado = ultimo_cupom = n_itens = 0;
	ajuste = pago = 0;
	imprime("COO:%06d  %s", coo, titulo);
}

static void consumidor(const char *cpf, const char *nome, const char *endereco) {
	if(*txt(cpf))
		imprime("CPF/CNPJ consumidor: %s %s %s", cpf, txt(nome), txt(endereco));
}

static void ajusta(const char *acres_desc, const char *tipo, const char *valor_ajuste, centavos *descontos, centavos *acrescimos) {
	centavos v = valor(valor_ajuste);
	if(*txt(tipo) == '%')
		v = (subtotal() * v + 5000) / 10000;
	switch(toupper(*txt(acres_desc))) {
		case 'D':
			ajuste = -v;
			*descontos += v;
			imprime("DESCONTO SUBTOTAL       -%s", reais(v));
			break;
		case 'A':
			ajuste = v;
			*acrescimos += v;
			imprime("ACRESCIMO SUBTOTAL      +%s", reais(v));
			break;
	}
}

static void imprime_totais(struct dia *d) {
	centavos bruta = 0;
	for(int i = 0; i < 9; i++) {
		bruta += d->aliquota[i];
		if(d->aliquota[i])
			imprime("%s %22s", aliquotas[i], reais(d->aliquota[i]));
	}
	imprime("VENDA BRUTA      %s", reais(bruta));
	imprime("CANCELAMENTOS    %s", reais(d->cancelamentos));
	imprime("DESCONTOS        %s", reais(d->descontos));
	imprime("ACRESCIMOS       %s", reais(d->acrescimos));
	imprime("VENDA LIQUIDA    %s", reais(bruta - d->cancelamentos - d->descontos + d->acrescimos));
	imprime("CUPONS FISCAIS   %d  CANCELADOS %d", d->cupons, d->cancelados);
	imprime("TROCO            %s", reais(d->troco));
	for(int i = 0; i < NAO_FISCAIS; i++)
		imprime("%02d %-13s %s", i + 1, nao_fiscais[i], reais(d->totalizador[i]));
	imprime("GT               %s", reais(gt));
}

#define LIVRE_OU_FALHA if(documento != LIVRE) return falha(8000)

/* Porta */
int Elgin_AbrePortaSerial(void) {
	porta_aberta = 1;
	return feito();
}

int Elgin_FechaPortaSerial(void) {
	PORTA;
	porta_aberta = 0;
	return feito();
}

int Elgin_RetornoImpressora(int *CodErro, char *MensagemErro) {
	*CodErro = erro;
	if(MensagemErro)
		*MensagemErro = 0;
	return 1;
}

int Elgin_LinhasEntreCupons(int NumeroLinhas) {
	PORTA;
	return feito();
}

int Elgin_AcionaGuilhotinaMFD(int TipoCorte) {
	PORTA;
	imprime("------------------------------------------------");
	return feito();
}

/* Estado */
int Elgin_VerificaEstadoImpressora(int *ACK, int *ST1, int *ST2) {
	PORTA;
	*ACK = 6;
	*ST1 = 2;	/* em linha */
	*ST2 = 0;
	return feito();
}

int Elgin_VerificaEstadoGaveta(int *EstadoGaveta) {
	PORTA;
	*EstadoGaveta = gaveta;
	return feito();
}

int Elgin_AcionaGaveta(void) {
	PORTA;
	gaveta = 1;
	imprime("GAVETA ACIONADA");
	return feito();
}

int Elgin_VerificaZPendente(int *Ret) {
	PORTA;
	*Ret = dia.inicio && dia_do_ano(dia.inicio) < dia_do_ano(time(NULL));
	return feito();
}

int Elgin_NumeroCupom(char *NumeroCupom) {
	PORTA;
	sprintf(NumeroCupom, "%06d", coo);
	return feito();
}

/* Cupom fiscal */
int Elgin_AbreCupom(const char *Cpf_Cnpj) {
	PORTA;
	LIVRE_OU_FALHA;
	documento_novo(CUPOM, "CUPOM FISCAL");
	dia.cupons++;
	consumidor(Cpf_Cnpj, "", "");
	return feito();
}

int Elgin_VendeItem(const char *CodProd, const char *Descricao, const char *Aliquota, const char *TipQuantidade,
	const char *Quantidade, int CasasDecimal, const char *ValUnit, const char *TipDesconto, const char *ValDesc) {
	PORTA;
	if(documento != CUPOM || totalizado)
		return falha(8000);
	int grupo = procura(aliquotas, 9, Aliquota);
	if(grupo < 0)
		return falha(8058);
	if(n_itens == MAX_ITENS)
		return falha(8044);
	centavos bruto = (milesimos(Quantidade) * milesimos(ValUnit) + 5000) / 10000;
	centavos desconto = valor(ValDesc);
	if(*txt(TipDesconto) == '%')
		desconto = (bruto * desconto + 5000) / 10000;
	itens[n_itens].total = bruto - desconto;
	itens[n_itens].cancelado = 0;
	dia.aliquota[grupo] += itens[n_itens].total;
	gt += itens[n_itens].total;
	n_itens++;
	imprime("%03d %-13s %-29s %s", n_itens, txt(CodProd), txt(Descricao), aliquotas[grupo]);
	imprime("    %s x %s - %s = %s", txt(Quantidade), txt(ValUnit), reais(desconto), reais(bruto - desconto));
	return feito();
}

int Elgin_CancelaItemGenerico(const char *NumItem) {
	PORTA;
	if(documento != CUPOM || totalizado)
		return falha(8000);
	int i = atoi(txt(NumItem)) - 1;
	if(i < 0 || i >= n_itens)
		return falha(8026);
	if(itens[i].cancelado)
		return falha(8049);
	itens[i].cancelado = 1;
	dia.cancelamentos += itens[i].total;
	imprime("CANCELAMENTO ITEM %03d  -%s", i + 1, reais(itens[i].total));
	return feito();
}

int Elgin_IniciaFechamentoCupom(const char *AcresDesc, const char *TipAcreDesc, const char *ValAcreDesc) {
	PORTA;
	if(documento != CUPOM || totalizado)
		return falha(8000);
	imprime("SUBTOTAL                %s", reais(subtotal()));
	ajusta(AcresDesc, TipAcreDesc, ValAcreDesc, &dia.descontos, &dia.acrescimos);
	totalizado = 1;
	imprime("TOTAL R$                %s", reais(subtotal() + ajuste));
	return feito();
}

/* Paga-se e fecha-se o cupom totalizado ou o recebimento não fiscal aberto */
static int em_pagamento(void) {
	return (documento == CUPOM && totalizado) || documento == RECEBIMENTO;
}

int Elgin_EfetuaFormaPagamento(const char *Desc, const char *Valor) {
	PORTA;
	if(!em_pagamento())
		return falha(8000);
	if(procura(formas, 5, Desc) < 0)
		return falha(8014);
	pago += valor(Valor);
	imprime("%-16s        %s", txt(Desc), reais(valor(Valor)));
	return feito();
}

int Elgin_TerminaFechamentoCupom(const char *Mensagem) {
	PORTA;
	if(!em_pagamento())
		return falha(8000);
	centavos total = subtotal() + ajuste;
	if(pago < total)
		return falha(8017);
	imprime("TROCO                   %s", reais(pago - total));
	imprime("%s", txt(Mensagem));
	dia.troco += pago - total;
	if(documento == RECEBIMENTO) {
		for(int i = 0; i < n_itens; i++)
			if(!itens[i].cancelado)
				dia.totalizador[itens[i].totalizador] += itens[i].total;
	}
	else {
		ultimo_cupom = 1;
		ultimo_total = total;
	}
	documento = LIVRE;
	return feito();
}

/* O cupom aberto (fiscal ou não fiscal), senão o último documento, se foi um cupom fiscal */
int Elgin_CancelaCupom(void) {
	PORTA;
	if(documento == CUPOM || documento == RECEBIMENTO) {
		centavos total = subtotal() + ajuste;
		if(documento == CUPOM) {
			dia.cancelamentos += total;
			dia.cancelados++;
		}
		else
			dia.nf_cancelamentos += total;
		documento = LIVRE;
		imprime("*** CANCELADO ***       -%s", reais(total));
		return feito();
	}
	if(!ultimo_cupom)
		return falha(8086);
	centavos total = ultimo_total;
	documento_novo(LIVRE, "CANCELAMENTO DE CUPOM FISCAL");
	dia.cancelamentos += total;
	dia.cancelados++;
	imprime("COO:%06d CANCELADO     -%s", coo - 1, reais(total));
	return feito();
}

/* Esta impressora não emite comprovante de crédito ou débito: não há vinculado a estornar */
int Elgin_EstornoNaoFiscalVinculadoMFD(const char *Cpf_Cnpj, const char *Nome, const char *Endereco) {
	PORTA;
	return falha(8067);
}

int Elgin_FechaComprovanteNaoFiscalVinculado(void) {
	PORTA;
	return falha(8000);
}

/* Relatório gerencial */
int Elgin_AbreRelatorioGerencial(void) {
	PORTA;
	LIVRE_OU_FALHA;
	documento_novo(GERENCIAL, "RELATORIO GERENCIAL");
	return feito();
}

int Elgin_RelatorioGerencial(const char *Texto) {
	PORTA;
	if(documento != GERENCIAL)
		return falha(8000);
	for(const char *s = txt(Texto); *s; s += strlen(s) < 48 ? strlen(s) : 48)
		imprime("%.48s", s);
	return feito();
}

int Elgin_FechaRelatorioGerencial(void) {
	PORTA;
	if(documento != GERENCIAL)
		return falha(8000);
	documento = LIVRE;
	return feito();
}

/* Não fiscais */
int Elgin_Sangria(const char *Valor) {
	PORTA;
	LIVRE_OU_FALHA;
	documento_novo(LIVRE, "SANGRIA");
	dia.totalizador[0] += valor(Valor);
	imprime("01 SANGRIA              %s", reais(valor(Valor)));
	return feito();
}

int Elgin_RecebimentoNaoFiscal(const char *IdTotalizador, const char *ValRec, const char *FormPagto) {
	PORTA;
	LIVRE_OU_FALHA;
	int t = totalizador(IdTotalizador);
	if(t < 0)
		return falha(8053);
	if(procura(formas, 5, FormPagto) < 0)
		return falha(8014);
	documento_novo(LIVRE, "COMPROVANTE NAO FISCAL");
	dia.totalizador[t] += valor(ValRec);
	imprime("%02d %-17s %s", t + 1, nao_fiscais[t], reais(valor(ValRec)));
	imprime("%-16s        %s", FormPagto, reais(valor(ValRec)));
	return feito();
}

int Elgin_AbreRecebimentoNaoFiscalMFD(const char *Cpf_Cnpj, const char *Nome, const char *Endereco) {
	PORTA;
	LIVRE_OU_FALHA;
	documento_novo(RECEBIMENTO, "COMPROVANTE NAO FISCAL");
	consumidor(Cpf_Cnpj, Nome, Endereco);
	return feito();
}

int Elgin_EfetuaRecebimentoNaoFiscalMFD(const char *IndexTotalizador, const char *Valor) {
	PORTA;
	if(documento != RECEBIMENTO)
		return falha(8000);
	int t = totalizador(IndexTotalizador);
	if(t < 0)
		return falha(8053);
	if(n_itens == MAX_ITENS)
		return falha(8044);
	itens[n_itens].total = valor(Valor);
	itens[n_itens].totalizador = t;
	itens[n_itens++].cancelado = 0;
	imprime("%02d %-17s %s", t + 1, nao_fiscais[t], reais(valor(Valor)));
	return feito();
}

int Elgin_AcrescimoDescontoSubtotalRecebimentoMFD(const char *flagDescAcresc, const char *tipoDescAcresc, const char *Valor) {
	PORTA;
	if(documento != RECEBIMENTO)
		return falha(8000);
	ajusta(flagDescAcresc, tipoDescAcresc, Valor, &dia.nf_descontos, &dia.nf_acrescimos);
	return feito();
}

int Elgin_VerificaTotalizadoresNaoFiscaisMFD(char *Nomes) {
	PORTA;
	*Nomes = 0;
	for(int i = 0; i < NAO_FISCAIS; i++)
		strcat(strcat(Nomes, i ? "," : ""), nao_fiscais[i]);
	return feito();
}

int Elgin_ValorTotalizadorNaoFiscalMFD(const char *Totalizador, char *Valor) {
	PORTA;
	int t = procura(nao_fiscais, NAO_FISCAIS, Totalizador);
	if(t < 0)
		return falha(8069);
	sprintf(Valor, "%012lld", dia.totalizador[t]);
	return feito();
}

/* Leitura X e Redução Z */
int Elgin_LeituraX(void) {
	PORTA;
	LIVRE_OU_FALHA;
	documento_novo(LIVRE, "LEITURA X");
	imprime_totais(&dia);
	return feito();
}

int Elgin_ReducaoZ(const char *Data, const char *Hora) {
	PORTA;
	LIVRE_OU_FALHA;
	documento_novo(LIVRE, "REDUCAO Z");
	imprime_totais(&dia);
	time_t agora = time(NULL);
	strftime(dia.data, sizeof dia.data, "%d/%m/%Y", localtime(&dia.inicio));
	strftime(dia.hora, sizeof dia.hora, "%H:%M:%S", localtime(&agora));
	dia.coo_final = coo;
	dia.gt_final = gt;
	dia.numero = ++reducoes;
	ultima = dia;
	memset(&dia, 0, sizeof dia);
	dia.gt_inicial = gt;
	return feito();
}

/* Relatórios da última Redução Z */
static void linha(FILE *f, int coluna, const char *rotulo, const char *texto) {
	fprintf(f, "%-*s: %s\n", coluna - 2, rotulo, texto);
}

/* Registro 60 mestre: o valor começa na coluna 28 */
static int tipo60(void) {
	char n[6][16];
	FILE *f = fopen(ARQUIVO_RETORNO, "w");
	if(!f)
		return falha(-8);
	sprintf(n[0], "%04d", ultima.numero);
	sprintf(n[1], "%03d", NUMERO_ECF);
	sprintf(n[2], "%06d", ultima.cupons);
	sprintf(n[3], "%06d", ultima.cancelados);
	sprintf(n[4], "%06d", ultima.coo_inicial);
	sprintf(n[5], "%06d", ultima.coo_final);
	linha(f, 27, "Registro", "60M");
	linha(f, 27, "Numero da reducao", n[0]);
	linha(f, 27, "Data do movimento", ultima.data);
	linha(f, 27, "Hora da reducao", ultima.hora);
	linha(f, 27, "Numero do ECF", n[1]);
	linha(f, 27, "Modelo do documento", "2D");
	linha(f, 27, "Cupons fiscais", n[2]);
	linha(f, 27, "Cupons cancelados", n[3]);
	linha(f, 27, "COO inicial", n[4]);
	linha(f, 27, "COO final", n[5]);
	linha(f, 27, "GT inicial", reais(ultima.gt_inicial));
	linha(f, 27, "GT final", reais(ultima.gt_final));
	fclose(f);
	return feito();
}

int Elgin_RelatorioTipo60Mestre(void) {
	PORTA;
	return tipo60();
}

int Elgin_RegistrosTipo60(void) {
	PORTA;
	return tipo60();
}

/* Mapa resumo: o valor começa na coluna 27, na ordem das variáveis do driver */
int Elgin_MapaResumo(void) {
	PORTA;
	static const char *rotulos[] = { "GT inicial", "Nao tributado", "Descontos", "Desconto ISS", "Acrescimos",
		"Acrescimo ISS", "ISS", "Cancelamentos", "Desconto subtotal", "Substituicao tributaria",
		"Cancelamento subtotal", "Lancamento gerencial", "Tributado ICMS", "Isento", "Nao incidencia", "ICMS",
		"Reducao ICMS", "Acrescimo ICMS", "Cancelamento ICMS", "Troco", "Sangria", "Suprimento",
		"Conferencia Z anterior", "Entradas", "Conferencia" };
	centavos tributado = 0;
	for(int i = 0; i < 6; i++)
		tributado += ultima.aliquota[i];
	centavos valores[] = { ultima.gt_inicial, ultima.aliquota[7], ultima.descontos, 0, ultima.acrescimos, 0, 0,
		ultima.cancelamentos, 0, ultima.aliquota[8], 0, 0, tributado, ultima.aliquota[6], ultima.aliquota[7], 0,
		0, 0, 0, ultima.troco, ultima.totalizador[0], ultima.totalizador[1], 0, 0, 0 };
	char ecf[8];
	FILE *f = fopen(ARQUIVO_RETORNO, "w");
	if(!f)
		return falha(-8);
	sprintf(ecf, "%03d", NUMERO_ECF);
	linha(f, 26, "Mapa resumo do ECF", ecf);
	linha(f, 26, "Data do movimento", ultima.data);
	for(int i = 0; i < 25; i++)
		linha(f, 26, rotulos[i], reais(valores[i]));
	fclose(f);
	return feito();
}

/* Campos em centavos separados por vírgula: 25 venda bruta, 32 a 34 cancelamentos, descontos e acréscimos não fiscais */
int Elgin_DadosUltimaReducaoMFD(char *Dados) {
	PORTA;
	centavos campos[35] = { 0 };
	for(int i = 0; i < 9; i++)
		campos[25] += ultima.aliquota[i];
	campos[32] = ultima.nf_cancelamentos;
	campos[33] = ultima.nf_descontos;
	campos[34] = ultima.nf_acrescimos;
	*Dados = 0;
	for(int i = 0; i < 35; i++)
		sprintf(Dados + strlen(Dados), "%s%014lld", i ? "," : "", campos[i]);
	return feito();
}

int Elgin_NumeroCuponsCancelados(char *NumeroCancelamentos) {
	PORTA;
	char n[8];
	sprintf(n, "%04d", ultima.cancelados % 10000);
	memcpy(NumeroCancelamentos, n, 4);
	return feito();
}
