/*
 * Checks the data layer directly, without the phone, plus the text helpers of the models. Each API
 * test selects the demo or production environment, then calls ConfigureClient, and a Loopback
 * server answers one path with a fixed status and body. The paths show where each call goes: the
 * demo record list to /DemoData/RecordList.json, a demo record's medication statements to
 * /DemoData/p2/PHSMeds.json, and production patient details to /fhir/v2.0.0/Patient. The remaining
 * tests build model objects in memory and check the formatted text, fallbacks and nulls their
 * helpers give.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MobileHR.Data;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using MobileHR.Model;
using Xunit;

namespace MobileHR.Tests
{
    public class DataLayerTests
    {
        [Fact]
        public async Task DemoRecordListIsReadAsModels()
        {
            using (var server = new Loopback())
            {
                // The second entry is a resource type with no model class of its own. It must
                // still be read, as a plain DomainResource, rather than make the whole list fail.
                server.Answer("/DemoData/RecordList.json", 200,
                    "{\"resourceType\":\"Bundle\",\"entry\":[{\"resource\":{\"resourceType\":\"RelatedPerson\",\"id\":\"p2\",\"name\":{\"given\":[\"Sam\"],\"family\":[\"Citizen\"]}}}," +
                    "{\"resource\":{\"resourceType\":\"Questionnaire\",\"id\":\"q1\"}}]}");
                var api = new MyHealthRecordApi();
                api.UseDemoEnvironment();
                api.ConfigureClient();

                // The demo environment is called with no token here.
                var response = await api.GetRecordList(null);

                var person = response.Data.EntriesOfType<RelatedPerson>().Single();
                Assert.Equal("Sam Citizen", person.Name.FullName());
                Assert.IsType<DomainResource>(response.Data.Entry[1].Resource);
            }
        }

        [Fact]
        public async Task HyphenatedStatusCodesAreRead()
        {
            using (var server = new Loopback())
            {
                // The status uses FHIR's hyphenated code, which must map to the EnteredInError
                // enum member.
                server.Answer("/DemoData/p2/PHSMeds.json", 200,
                    "{\"resourceType\":\"Bundle\",\"entry\":[{\"resource\":{\"resourceType\":\"MedicationStatement\",\"id\":\"m1\",\"status\":\"entered-in-error\"}}]}");
                var api = new MyHealthRecordApi();
                api.UseDemoEnvironment();
                api.ConfigureClient();

                var response = await api.GetMedicationStatement(null, "p2");

                Assert.Equal(MedicationStatementStatus.EnteredInError, response.Data.EntriesOfType<MedicationStatement>().Single().Status);
            }
        }

        [Fact]
        public void FeedItemsWithoutThumbnailOrDescriptionAreKept()
        {
            using (var server = new Loopback())
            {
                // The first item has no thumbnail and a description holding escaped markup; the
                // second has a thumbnail and no description. Both must be kept.
                server.Answer("/feed/", 200,
                    "<rss><channel><item><guid>https://blog.example/?p=7</guid><title>No picture</title><description>Read on &lt;a href=\"x\"&gt;</description></item>" +
                    "<item><guid>https://blog.example/?p=8</guid><title>No summary</title><post-thumbnail><url>https://blog.example/8.png</url></post-thumbnail></item></channel></rss>");

                var articles = new MyHealthRecordApi().GetArticles();

                Assert.Equal(new[] { "No picture", "No summary" }, articles.Select(a => a.Title));
                // The escaped anchor is dropped from the description, leaving its trailing space,
                // and a missing description gives null, not an empty string.
                Assert.Equal(new[] { "Read on ", null }, articles.Select(a => a.Description));
                Assert.Equal(new[] { null, "https://blog.example/8.png" }, articles.Select(a => a.ImageSource));
            }
        }

        /// <summary>
        /// All four bodies are served with status 502, so the body alone decides the issue. An
        /// OAuth error becomes an Error asking for a myGov update. An OperationOutcome keeps its
        /// severity, and its text is shown except for information, which reads No items found. A
        /// body that is not JSON gives an Error naming the HTTP status as text and as enum name.
        /// </summary>
        [Theory]
        [InlineData("{\"error\":\"invalid_grant\",\"error_description\":\"The provided authorization grant (code) is invalid\"}",
                    IssueSeverity.Error, "The system requires you to update your myGov login.")]
        [InlineData("{\"resourceType\":\"OperationOutcome\",\"issue\":[{\"severity\":\"fatal\",\"details\":{\"text\":\"Please narrow the search\"}}]}",
                    IssueSeverity.Fatal, "Please narrow the search")]
        [InlineData("{\"resourceType\":\"OperationOutcome\",\"issue\":[{\"severity\":\"information\",\"details\":{\"text\":\"No matching records\"}}]}",
                    IssueSeverity.Information, "No items found")]
        [InlineData("<html>Bad gateway</html>",
                    IssueSeverity.Error, "The My Health Record System returned an error for this request: Bad Gateway (BadGateway)")]
        public async Task ErrorResponseBecomesAnIssue(string body, IssueSeverity severity, string description)
        {
            using (var server = new Loopback())
            {
                server.Answer("/fhir/v2.0.0/Patient", 502, body);
                var api = new MyHealthRecordApi();
                api.UseProductionEnvironment();
                api.ConfigureClient();

                var response = await api.GetPatientDetails("token");

                Assert.False(response.WasSuccess);
                var issue = response.Issues.Single();
                Assert.Equal(severity, issue.Severity);
                Assert.Equal(description, issue.FriendlyDescription());
            }
        }

        [Fact]
        public void ServiceDateRangeCoversEachKindOfDate()
        {
            // Dates are shown as dd/MM/yyyy. A period with only a start or only an end keeps the
            // separator on its open side, and an item with neither a date nor a period gives null.
            Assert.Equal("03/02/2024", new ExplanationOfBenefitItem { ServicedDate = new DateTime(2024, 2, 3) }.ServiceDateRange());
            Assert.Equal("03/02/2024 - ", new ExplanationOfBenefitItem { ServicedPeriod = new Period { Start = new DateTime(2024, 2, 3) } }.ServiceDateRange());
            Assert.Equal(" - 04/02/2024", new ExplanationOfBenefitItem { ServicedPeriod = new Period { End = new DateTime(2024, 2, 4) } }.ServiceDateRange());
            Assert.Null(new ExplanationOfBenefitItem().ServiceDateRange());
        }

        [Fact]
        public void PrimaryNamePrefersTheUsualName()
        {
            var names = new System.Collections.Generic.List<HumanName>
            {
                new HumanName { Use = NameUse.Official, Given = new System.Collections.Generic.List<string> { "Jane" }, Family = new System.Collections.Generic.List<string> { "Smith" } },
                new HumanName { Use = NameUse.Usual, Text = "Janey Smith" },
            };
            // A usual name with text wins over an official one. Without it, the official given and
            // family names are joined with a space, and initials take the first letter of each:
            // Jane Smith gives JS. An empty list gives null.
            Assert.Equal("Janey Smith", names.PrimaryName());
            names.RemoveAt(1);
            Assert.Equal("Jane Smith", names.PrimaryName());
            Assert.Equal("JS", names[0].Initials());
            names.Clear();
            Assert.Null(names.PrimaryName());
        }

        [Fact]
        public void MissingPartsGiveNoValueOrTheFallback()
        {
            // Each helper returns null, the plain value or Unknown when the part it reads is
            // missing or empty, instead of throwing.
            Assert.Null(new ExplanationOfBenefitItem().ServiceDate());
            Assert.Null(new PBSItemsModel(new ExplanationOfBenefit { Item = new List<ExplanationOfBenefitItem>() }).ServicedDate);
            Assert.Equal("Influenza", new Immunisation { Against = "Influenza" }.Detail);
            Assert.Null(new AllergyIntolerance { Extension = new List<Extension>() }.AllergyIntoleranceDetailedType());
            Assert.Equal("Unknown", new PatientDetailsModel(new Patient { Identifier = new List<Identifier>() }).IdentifierFormatted);
        }

        [Fact]
        public void ContactListsEachRelationshipWithItsLabel()
        {
            var contact = new Contact
            {
                Name = new HumanName { Text = "Ann Lee" },
                Telecom = new List<ContactPoint> { new ContactPoint { Value = "0400 000 000" } },
                Relationship = new List<CodeableConcept> { new CodeableConcept { Text = "Mother" }, new CodeableConcept { Text = "Emergency contact" } },
            };
            // The name and telecom are joined by " : ", and every relationship adds its own "
            // Relation: " label, in list order.
            Assert.Equal("Ann Lee : 0400 000 000 Relation: Mother Relation: Emergency contact", contact.ContactDetails());
        }

        [Fact]
        public void QueryValuesAreEscapedWhole() =>
            Assert.Equal("DocumentReference?patient=p2&type=a%26b%3Dc%23d", UriHelper.JoinParameters("DocumentReference",
                new KeyValuePair<string, string>("patient", "p2"), new KeyValuePair<string, string>("type", "a&b=c#d")));
    }
}
