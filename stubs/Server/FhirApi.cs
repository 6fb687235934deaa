// Stands in for the record system's FHIR API (and, through RecordServer, the content host, OAuth and
// the myGov sign-in). It answers searches from the demo data files of each record, filtered by the
// query parameters the app sends, and zips each document's folder into a CDA package on request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json.Nodes;

namespace MobileHR.Server
{
    class FhirApi
    {
        /// <summary>
        /// Per resource type: the record's files that hold it, and a test per search parameter that
        /// a resource must pass for each value given (repeated parameters must all pass).
        /// </summary>
        class SearchType
        {
            public string[] Files { get; set; }
            /// <summary>A parameter that picks files by name prefix instead of testing resources.</summary>
            public string FileParameter { get; set; }
            public Dictionary<string, Func<JsonNode, string, bool>> Tests { get; set; } = new Dictionary<string, Func<JsonNode, string, bool>>();
        }

        static readonly Dictionary<string, SearchType> searchTypes = new Dictionary<string, SearchType>
        {
            ["AllergyIntolerance"] = new SearchType
            {
                Files = new[] { "PHSAllergies.json", "SHSAllergies.json" },
                Tests = { ["reporter._type"] = ReferenceType("reporter") },
            },
            ["MedicationStatement"] = new SearchType
            {
                Files = new[] { "PHSMeds.json" },
                Tests = { ["source._type"] = ReferenceType("informationSource") },
            },
            ["MedicationOrder"] = new SearchType
            {
                Files = new[] { "MedOrders.json" },
                Tests = { ["datewritten"] = DateTest("dateWritten") },
            },
            ["MedicationDispense"] = new SearchType
            {
                Files = new[] { "MedDispenses.json" },
                Tests = { ["whenhandedover"] = DateTest("whenHandedOver") },
            },
            ["ExplanationOfBenefit"] = new SearchType
            {
                Files = new[] { "PBSItems.json", "MBSItems.json" },
                FileParameter = "coverage.plan",
                Tests = { ["created"] = DateTest("created") },
            },
            ["DocumentReference"] = new SearchType
            {
                Files = new[] { "DocumentLists/*.json" },
                Tests = { ["class"] = DocumentClass, ["created"] = DateTest("created") },
            },
        };

        readonly string recordsFolder;

        public FhirApi(string recordsFolder)
        {
            this.recordsFolder = recordsFolder;
        }

        public Reply Answer(string[] path, Query query, string contentType = Reply.FHIR_JSON)
        {
            if (path.Length == 1 && path[0] == "Patient")
            {
                return Reply.Json(200, Bundle(RecordIds().Select(id => Load(id, "PatientDetails.json")).ToList()), contentType);
            }
            if (path.Length == 1 && path[0] == "RelatedPerson")
            {
                // A record list that holds an OperationOutcome is the record system refusing the request.
                var records = Load(null, "RecordList.json");
                return Text(records["resourceType"]) == "OperationOutcome"
                    ? Reply.Json(403, records, contentType)
                    : Reply.Json(200, Bundle(Entries(records).ToList()), contentType);
            }
            if (path.Length == 2 && path[0] == "Patient")
            {
                return RecordIds().Contains(path[1])
                    ? Reply.Json(200, Load(path[1], "PatientDetails.json"), contentType)
                    : Reply.Json(404, Outcome("error", "not-found", $"No matching patient was found for {path[1]}"), contentType);
            }
            if (path.Length == 2 && path[0] == "Binary")
            {
                return Binary(query.Get("patient"), path[1], contentType);
            }
            if (path.Length == 1 && searchTypes.TryGetValue(path[0], out var searchType))
            {
                return Search(path[0], searchType, query);
            }
            return Reply.Json(404, Outcome("error", "not-supported", $"The resource {string.Join("/", path)} is not supported"), contentType);
        }

        Reply Search(string type, SearchType searchType, Query query)
        {
            // ExplanationOfBenefit names the patient "patientreference", the others "patient".
            var patient = query.Get("patient") ?? query.Get("patientreference");
            if (patient == null || !RecordIds().Contains(patient))
            {
                return Reply.Json(404, Outcome("error", "not-found", $"No matching record was found for the patient {patient}"), Reply.FHIR_JSON);
            }

            var files = searchType.Files.SelectMany(f => RecordFiles(patient, f));
            foreach (var plan in searchType.FileParameter == null ? new string[0] : query.All(searchType.FileParameter))
            {
                files = files.Where(f => Path.GetFileName(f).StartsWith(plan, StringComparison.OrdinalIgnoreCase));
            }
            var matches = files.SelectMany(f => Entries(JsonNode.Parse(File.ReadAllText(f))))
                               .Where(resource => searchType.Tests.All(test => query.All(test.Key).All(value => test.Value(resource, value))))
                               .ToList();

            var included = new List<JsonNode>();
            if (type == "MedicationDispense" && query.All("_include").Contains("MedicationDispense:authorizingPrescription"))
            {
                var orders = RecordFiles(patient, "MedOrders.json").SelectMany(f => Entries(JsonNode.Parse(File.ReadAllText(f)))).ToList();
                var wanted = matches.SelectMany(d => d["authorizingPrescription"]?.AsArray() ?? new JsonArray())
                                    .Select(r => Text(r?["reference"])).Distinct().ToList();
                included = orders.Where(o => wanted.Contains("MedicationOrder/" + Text(o["id"]))).ToList();
            }
            return Reply.Json(200, Bundle(matches, included), Reply.FHIR_JSON);
        }

        public Reply Binary(string patient, string documentId, string contentType)
        {
            var folder = patient != null && RecordIds().Contains(patient)
                ? RecordServer.Inside(recordsFolder, patient, "Documents", documentId)
                : null;
            if (folder == null || !Directory.Exists(folder))
            {
                return Reply.Json(404, Outcome("error", "not-found", $"No matching document was found for {documentId}"), contentType);
            }
            return Reply.Json(200, new JsonObject
            {
                ["resourceType"] = "Binary",
                ["id"] = documentId,
                ["contentType"] = "application/zip",
                ["content"] = Convert.ToBase64String(Package(folder)),
            }, contentType);
        }

        /// <summary>The package of a document of any record, for the unauthenticated test download.</summary>
        public byte[] FindPackage(string documentId)
        {
            var folder = RecordIds().Select(id => RecordServer.Inside(recordsFolder, id, "Documents", documentId))
                                    .FirstOrDefault(f => f != null && Directory.Exists(f));
            return folder == null ? null : Package(folder);
        }

        /// <summary>
        /// Zips a document folder as a CDA package: the root CDA_ROOT.XML and any attachments, in the
        /// package's IHE_XDM/SUBSET01 folder.
        /// </summary>
        static byte[] Package(string folder)
        {
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var entry = zip.CreateEntry("IHE_XDM/SUBSET01/" + Path.GetFileName(file));
                    using (var target = entry.Open())
                    {
                        target.Write(File.ReadAllBytes(file));
                    }
                }
            }
            return stream.ToArray();
        }

        public static JsonObject Outcome(string severity, string code, string text) => new JsonObject
        {
            ["resourceType"] = "OperationOutcome",
            ["issue"] = new JsonArray(new JsonObject
            {
                ["severity"] = severity,
                ["code"] = code,
                ["details"] = new JsonObject { ["text"] = text },
            }),
        };

        static JsonObject Bundle(List<JsonNode> matches, List<JsonNode> included = null)
        {
            var entries = new JsonArray();
            foreach (var (resource, mode) in matches.Select(r => (r, "match")).Concat((included ?? new List<JsonNode>()).Select(r => (r, "include"))))
            {
                entries.Add(new JsonObject
                {
                    ["resource"] = resource.DeepClone(),
                    ["search"] = new JsonObject { ["mode"] = mode },
                });
            }
            return new JsonObject
            {
                ["resourceType"] = "Bundle",
                ["type"] = "searchset",
                ["total"] = matches.Count,
                ["entry"] = entries,
            };
        }

        /// <summary>The record ids: those of the RelatedPerson entries in RecordList.json.</summary>
        List<string> RecordIds() => Entries(Load(null, "RecordList.json")).Select(r => Text(r["id"])).ToList();

        JsonNode Load(string recordId, string file) =>
            JsonNode.Parse(File.ReadAllText(recordId == null ? Path.Combine(recordsFolder, file) : Path.Combine(recordsFolder, recordId, file)));

        IEnumerable<string> RecordFiles(string recordId, string pattern)
        {
            var folder = Path.Combine(recordsFolder, recordId, Path.GetDirectoryName(pattern));
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, Path.GetFileName(pattern)).OrderBy(f => f, StringComparer.Ordinal)
                : Enumerable.Empty<string>();
        }

        static IEnumerable<JsonNode> Entries(JsonNode bundle) =>
            (bundle?["entry"]?.AsArray() ?? new JsonArray()).Select(e => e?["resource"]).Where(r => r != null);

        static string Text(JsonNode node) => node is JsonValue value && value.TryGetValue<string>(out var text) ? text : null;

        /// <summary>"Patient" matches a reference such as "Patient/123" in the given field.</summary>
        static Func<JsonNode, string, bool> ReferenceType(string field) =>
            (resource, type) => Text(resource[field]?["reference"])?.StartsWith(type + "/", StringComparison.Ordinal) == true;

        /// <summary>"ge2024-01-01" / "le2024-12-31" (or a plain date for that day) against a date field.</summary>
        static Func<JsonNode, string, bool> DateTest(string field) => (resource, value) =>
        {
            var date = ParseDate(Text(resource[field]));
            // Any two letters at the start of a value are taken as the prefix, but only ge and le
            // act as bounds. FHIR's other date prefixes, such as gt, lt, ne, sa and eb, fall
            // through to the equality test here. So gt2024-01-01 matches only 1 January 2024
            // instead of the dates after it.
            var prefix = value.Length > 2 && char.IsLetter(value[0]) ? value.Substring(0, 2) : "eq";
            // A partial bound is set to its first day. So eq2024, or a plain 2024, matches only 1
            // January 2024, and le2024-06 stops at 1 June. FHIR search treats a partial date as
            // the whole year or month it names.
            var bound = ParseDate(prefix == "eq" ? value : value.Substring(2));
            if (date == null || bound == null)
            {
                return false;
            }
            switch (prefix)
            {
                case "ge": return date >= bound;
                case "le": return date <= bound;
                default: return date == bound;
            }
        };

        static DateTime? ParseDate(string text)
        {
            if (text == null)
            {
                return null;
            }
            var formats = new[] { "yyyy-MM-dd", "yyyy-MM", "yyyy" };
            var part = text.Length >= 10 ? text.Substring(0, 10) : text;
            return DateTime.TryParseExact(part, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : (DateTime?)null;
        }

        /// <summary>"code^^system" matches a class coding with that code and system.</summary>
        static bool DocumentClass(JsonNode resource, string value)
        {
            var parts = value.Split("^^");
            return (resource["class"]?["coding"]?.AsArray() ?? new JsonArray())
                .Any(c => Text(c?["code"]) == parts[0] && (parts.Length < 2 || Text(c?["system"]) == parts[1]));
        }
    }
}
