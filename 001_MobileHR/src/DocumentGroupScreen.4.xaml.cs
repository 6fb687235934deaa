using MobileHR.Data;
using MobileHR.Data.Zalbevio;
using MobileHR.Domain.Plugins;
using System.Linq;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using LogicAplicativa;
using System.Collections.Generic;
using System.Net.Http;
using MobileHR.Xfmr.prilaRen;
using System.Net.Http.Headers;
using System.Xml.Serialization;
using MobileHR.Controls;

namespace MobileHR
{
    public partial class DocumentGroupScreen : PatientBaseScreen
    {
        public DocumentGroupScreen(ZalbevioPatient patient,
            IEnumerable<IGrouping<string, List<DocumentDTO>>> documents): base(patient)
        {
            InitializeComponent();
            // The grouped documents are wrapped in the view model that the XAML bindings read.
            BindingContext = new DocumentGroupVM(documents);
       }

        private DataTemplate CreateDocumentItemTemplate()
        {
            // A new layout is built for each row. Each tap recognizer sends the `ListItem` itself
            // as the sender, which the handler casts.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Spacing = 0 };

                var listItem = new ListItem();
                listItem.SetBinding(ListItem.TextProperty, "Title");
                listItem.SetBinding(ListItem.CategoryProperty, "Category");
                listItem.SetBinding(ListItem.DetailProperty, "Description");
                // The date is shown as day/month/year.
                listItem.SetBinding(ListItem.DateProperty, new Binding("Date", stringFormat: "{0:dd/MM/yyyy}"));
                listItem.SetBinding(ListItem.IconProperty, "IconSource");
                listItem.SetBinding(ListItem.SourceItemProperty, "SourceItem");

                var tap = new TapGestureRecognizer();
                tap.Tapped += Handle_ItemSelected;
                listItem.GestureRecognizers.Add(tap);
                layout.Children.Add(listItem);

                var divider = new BoxView();
                divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");
                layout.Children.Add(divider);

                return layout;
            });
        }

        /// <summary>
        /// This is an `async void` event handler, so every failure must be caught here. Each branch
        /// opens exactly one modal screen and then stops.
        /// </summary>
        public async void Handle_ItemSelected(object sender, EventArgs e)
        {
            var grupoModel = (ListItem)sender; 


            try
            {
                var cliente = PersonSession.Current as Cliente;

                #region Extrai o tipo de documento Demanda Reuniao
                // A row with no `SourceItem` stands for a meeting-request group. Its data list is
                // read at index 0, so an empty list throws and the error reaches the catch.
                if (grupoModel.SourceItem == null)
                {

                    // `SourceData` is expected to be either a Zalbevio document list or a
                    // health-program document list. Any other type fails the cast and throws.
                    int nuSiagsDAE =  grupoModel.SourceData is List<DocumentoZalbevioViewModel> ? 
                                            ((List<DocumentoZalbevioViewModel>)grupoModel.SourceData)[0].NuSiagsDAE :
                                            ((List<DocumentoProgramaSaudeViewModel>)grupoModel.SourceData)[0].NuSiagsDAE;
                    // Type "7P" passes the data on as a health-program list, and every other type
                    // passes it as a Zalbevio list. `as` yields null for the other type.
                    if ((grupoModel.SourceData is List<DocumentoZalbevioViewModel> && ((List<DocumentoZalbevioViewModel>)grupoModel.SourceData)[0].TipoDocumento == "7P")
                    || (grupoModel.SourceData is List<DocumentoProgramaSaudeViewModel> && ((List<DocumentoProgramaSaudeViewModel>)grupoModel.SourceData)[0].TipoDocumento == "7P"))
                    {                         
                        {
                            ((Page)this).Navigation.PushModalAsync(new DemandaReuniaoGroupScreen(_Patient, nuSiagsDAE, grupoModel.SourceData as List<DocumentoProgramaSaudeViewModel>));
                            return;
                        }
                    }          
                    else
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new DemandaReuniaoGroupScreen(_Patient, nuSiagsDAE, grupoModel.SourceData as List<DocumentoZalbevioViewModel>));
                        return;
                    }
                   
                }
                #endregion

                #region Fluxo antigo

                if (grupoModel.SourceItem.Item1 == "Documentos de Medicamento")
                {
                    List<DocumentoZalbevioViewModel> lstdocuments = grupoModel.SourceItem.Item2 as List<DocumentoZalbevioViewModel>;
                    // Documents that share the same operator, business and contract are handled
                    // once. Only the first of each group is looked at.
                    foreach (var item in lstdocuments.DistinctBy(x => new { OperadoraConceder = x.OperadoraConceder, NegocioConceder = x.NegocioConceder, NucontratoContratoVO = x.NucontratoContratoVO }))
                    {
                        // The first distinct item that has medication usage decides the outcome
                        // and returns. If no item has it, the plain viewer opens after the loop.
                        if (item.UtilizacaoMedicamento != null)
                        {
                            var cpfDoenteEstaContratoOperadora = this._Patient.ListaVinculosPaciente.Any(p => p.NoModalidadeVinculo == item.UtilizacaoMedicamento.NoTipoPessoa);

                            // The meeting-request page is included when the patient has a matching
                            // link, or has no link but the person type parses as the holder value.
                            // In both cases the usage type must be neither "P" nor "E".
                            var incluirPaginaDemandaReuniao = ((cpfDoenteEstaContratoOperadora == false &&
                                int.TryParse(item.UtilizacaoMedicamento.TpPessoa, out int tp) &&
                                                        tp == (int)Enums.TpPessoa.iTitular) ||
                                                            cpfDoenteEstaContratoOperadora) &&
                                                            item.UtilizacaoMedicamento.TpUtilizacao != "P" &&
                                                            item.UtilizacaoMedicamento.TpUtilizacao != "E";


                            #region utilizado em uhfluxo que traz dados de contrato desatualizados

                            // Contracts are fetched only when both the operator and business codes
                            // are present and non-zero. Otherwise the plain viewer opens.
                            if ((item.OperadoraConceder.HasValue && item.OperadoraConceder != 0) &&
                                (item.NegocioConceder.HasValue && item.NegocioConceder != 0))
                            {
                                // The lookup uses the same person-type match as the flag above. If
                                // no link matches, `cpfPessoa` is null and reading its CPF throws
                                // into the catch below.
                                var cpfPessoa = this._Patient.ListaVinculosPaciente.FirstOrDefault(x =>
                                    x.NoModalidadeVinculo == item.UtilizacaoMedicamento.NoTipoPessoa);

                                Uri urlAcessoSaudeUpV2 = new Uri(ZalbevioPluginConfig.Config.UrlApiWS + "Api/ObterContratosPorBeneficiario");
                                // The body is a hand-built JSON-like string with single quotes and
                                // an unquoted key. It is sent as `application/json`, so the
                                // service must accept this form.
                                string reqContent = String.Format("{{Cpf:'{0}'}}", cpfPessoa.NuCPFVinculo);
                                HttpResponseMessage responseContratos = null;
                                List<ContratoUtilizacaoModel> listaContratoUpV3 = new List<ContratoUtilizacaoModel>(); ;
                                using (HttpClient client = new HttpClient())
                                {
                                    client.BaseAddress = new Uri(ZalbevioPluginConfig.Config.UrlApiWS);
                                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                                    HttpContent contentObterContratos = new StringContent(reqContent);
                                    contentObterContratos.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                                    // `.Result` blocks the calling thread until the POST finishes.
                                    // The response is kept after the client is disposed, and only
                                    // its content is read below.
                                    responseContratos = client.PostAsync(urlAcessoSaudeUpV2, contentObterContratos).Result;
                                }
                                if (responseContratos != null && responseContratos.Content != null)
                                {
                                    Retorno retornoContratos = null;

                                    var resultContentContratos = responseContratos.Content.ReadAsStringAsync();
                                    retornoContratos = Newtonsoft.Json.JsonConvert.DeserializeObject<Retorno>(resultContentContratos.Result);

                                    #region Preenche dados de contrato

                                    if (retornoContratos != null)
                                    {
                                        // The service wraps its payload. `ResultadoJson` holds a
                                        // second JSON string that must be deserialized on its own
                                        // into the contract list.
                                        listaContratoUpV3 = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ContratoUtilizacaoModel>>(retornoContratos.ResultadoJson);
                                    }

                                    #endregion

                                }

                                var item_operadoraConceder = item.OperadoraConceder.HasValue ? item.OperadoraConceder : 0;
                                var item_negocioConceder = item.NegocioConceder.HasValue ? item.NegocioConceder : 0;

                                // The nullable values were already checked as non-zero above.
                                // Comparing with the zero defaults keeps the lambda free of
                                // `.Value` calls.
                                var lstContratosFiltradosPorOpeeNego = listaContratoUpV3.Where(x => x.cdOperadora == item_operadoraConceder && x.cdNegocio == item_negocioConceder).ToList();
                                var idx = 0;

                                if (lstContratosFiltradosPorOpeeNego.Count > 0)
                                {
                                    var totalcnt = lstContratosFiltradosPorOpeeNego.Count;
                                    var cntsidx = 0;


                                    foreach (var itemMorador in lstContratosFiltradosPorOpeeNego)
                                    {
                                        cntsidx += 1;
                                        // The check runs before the operator filter below, so it
                                        // sees the count of every contract visited so far,
                                        // including those skipped by `continue`.
                                        if (totalcnt < cntsidx)
                                        {
                                            incluirPaginaDemandaReuniao = true;
                                        }

                                        if (itemMorador.cdOperadora == 9000001211126)
                                        {
                                            // Contracts under this operator code count only when
                                            // their contract number ends with the given suffix.
                                            // Any other contract under that operator is passed
                                            // over and the loop moves on.
                                            if (!lstContratosFiltradosPorOpeeNego[idx].nucontrato.EndsWith("10121440/0012"))
                                            {
                                                continue;
                                            }
                                        }

                                        // The chosen contract overwrites the operator, business
                                        // and contract on the distinct item and on the entry at
                                        // `idx` of the bound list. The viewer then receives those
                                        // values, not the ones the document was loaded with.
                                        item.OperadoraConceder = itemMorador.cdOperadora;
                                        item.NegocioConceder = itemMorador.cdNegocio;
                                        item.NucontratoContratoVO = itemMorador.nucontrato;
                                        item.NuDependenciaContratoVO = itemMorador.nudependencia;

                                        ((List<DocumentoZalbevioViewModel>)grupoModel.SourceData)[idx].OperadoraConceder = item.OperadoraConceder;
                                        ((List<DocumentoZalbevioViewModel>)grupoModel.SourceData)[idx].NegocioConceder = item.NegocioConceder;
                                        ((List<DocumentoZalbevioViewModel>)grupoModel.SourceData)[idx].NucontratoContratoVO = item.NucontratoContratoVO;

                                        await Application.Current.MainPage.Navigation.PushModalAsync(new VisualizarDocumentoScreen(_Patient, (List<DocumentoZalbevioViewModel>)grupoModel.SourceData, idx, incluirPaginaDemandaReuniao));
                                        // Only the first contract that passes the filters opens a
                                        // viewer. `break` stops a second modal from being pushed
                                        // for the same tap.
                                        break;
                                    }
                                }
                                else
                                {
                                    await Application.Current.MainPage.Navigation.PushModalAsync(new VisualizarDocumentoScreen(_Patient));
                                }
                            }
                            else
                            {
                                await Application.Current.MainPage.Navigation.PushModalAsync(new VisualizarDocumentoScreen(_Patient));
                            }
                            #endregion

                            return;
                        }
                    }

                    await Application.Current.MainPage.Navigation.PushModalAsync(new VisualizarDocumentoScreen(_Patient));
                }
                else
                {
                    RelatorioSaudeViewModel relatorio = new RelatorioSaudeViewModel();

                    await Application.Current.MainPage.Navigation.PushModalAsync(new VisualizarDocumentoScreen(_Patient));
                    return;
                }
                #endregion
            }
            catch (Exception erro)
            {
                // Any exception from parsing, the HTTP call or navigation is passed to the
                // platform error handler instead of crashing the tap.
                MobileHR.HelperApp.App.ManipularMensagemErroPlataforma(erro);
            }
        }
    }
}
