// Aizvietotājs DGN pārbaudes serverim (upload.php, getstatus.php, download.php).
// Īstu DGN/DWG pārbaudi šeit neveic: par kļūdām uzskata rindas ar atstarpēm beigās
// (tās izlabo) un rindas ar tabulāciju (tās paliek neizlabotas). Darba statuss mainās
// ar katru statusa pieprasījumu: gaida rindā, tiek apstrādāts, pārbaudīts.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;

namespace StandInServer
{
    public class DgnServer
    {
        private static readonly string[] ValidFileExtensions = new[] { ".dgn", ".dwg" };
        private static readonly Encoding Bytes = Encoding.GetEncoding(28591);

        private class Job
        {
            public uint WorkId;
            public string HashJobId;
            public string Name;
            public int StatusRequests;
            public DateTime? StartedAt;
            public uint Errors;
            public uint ErrorsLeft;
            public byte[] FixedDocument;
            public string HashFixedDocument;

            // Trešajā statusa pieprasījumā darbs ir pārbaudīts
            public bool IsChecked { get { return StatusRequests >= 3; } }
        }

        private readonly List<Job> jobs = new List<Job>();

        public Response Answer(string page, NameValueCollection query, byte[] body)
        {
            lock (jobs)
            {
                switch (page)
                {
                    case "upload.php": return Upload(query["email"], query["name"], body);
                    case "getstatus.php": return GetStatus(query["hash"]);
                    case "download.php": return Download(query["hash"]);
                    default: return Response.Text(404, "Lapa nav atrasta: " + page);
                }
            }
        }

        private Response Upload(string email, string name, byte[] document)
        {
            if (email == null || !email.Contains("@"))
                return Response.Text(400, "Nederīga e-pasta adrese!");
            if (name == null || !ValidFileExtensions.Contains(Path.GetExtension(name).ToLower()))
                return Response.Text(400, "Neatbalstīts dokumenta paplašinājums!");
            if (document.Length == 0)
                return Response.Text(400, "Dokuments ir tukšs!");

            string text = Bytes.GetString(document);
            string fixedText = Fix(text);
            Job job = new Job { WorkId = (uint)jobs.Count + 1, Name = name, Errors = CountErrors(text), ErrorsLeft = CountErrors(fixedText) };
            job.FixedDocument = Bytes.GetBytes(fixedText);
            job.HashFixedDocument = UpdateServer.MD5Hex(job.FixedDocument);
            job.HashJobId = UpdateServer.MD5Hex(Encoding.UTF8.GetBytes(job.WorkId + "|" + name + "|" + email));
            jobs.Add(job);

            return Response.Json(new { job.WorkId, job.HashJobId, job.Name });
        }

        private Response GetStatus(string hashJobId)
        {
            Job job = jobs.FirstOrDefault(x => x.HashJobId == hashJobId);
            if (job == null)
                return Response.Text(404, "Darbs nav atrasts!");

            job.StatusRequests++;
            if (job.StatusRequests >= 2 && job.StartedAt == null)
                job.StartedAt = DateTime.Now;

            return Response.Json(new
            {
                job.HashJobId,
                Status = job.IsChecked ? (bool?)true : null,
                job.StartedAt,
                Errors = job.IsChecked ? job.Errors : 0,
                ErrorsLeft = job.IsChecked ? job.ErrorsLeft : 0,
                HashFixedDocument = job.IsChecked ? job.HashFixedDocument : null
            });
        }

        private Response Download(string hashFixedDocument)
        {
            Job job = jobs.FirstOrDefault(x => x.HashFixedDocument == hashFixedDocument && x.IsChecked);
            if (job == null)
                return Response.Text(404, "Dokuments nav atrasts!");
            return new Response { ContentType = "application/octet-stream", Body = job.FixedDocument };
        }

        /// <summary>
        /// Kļūdu skaits: rindas ar atstarpēm beigās un rindas ar tabulāciju
        /// </summary>
        private static uint CountErrors(string text)
        {
            uint errors = 0;
            foreach (string line in text.Split('\n'))
            {
                string content = line.TrimEnd('\r');
                string trimmed = content.TrimEnd(' ', '\t');
                if (trimmed.Length < content.Length) errors++;
                if (trimmed.Contains('\t')) errors++;
            }
            return errors;
        }

        /// <summary>
        /// Izlabo atstarpes rindu beigās
        /// </summary>
        private static string Fix(string text)
        {
            return string.Join("\n", text.Split('\n').Select(line =>
                line.EndsWith("\r") ? line.TrimEnd('\r').TrimEnd(' ', '\t') + "\r" : line.TrimEnd(' ', '\t')));
        }
    }
}
