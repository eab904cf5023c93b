// Stand-in for the program's REST micro-services: the rules of particular services, by the shape of the
// path ({x} is any one segment, <p> a path), on top of the general ones in DocumentStore.cs. Each answers
// a call the way its caller in the program reads it.
// Writes answered as their callers read them
// - POST to ".../boxDepthPoint" (a box's depth points) or ".../grouping" (a project's borehole groups)
//   answers a list holding the saved item.
// - A report interval list, read at "<p>/all-intervals", is written at "<p>" (a borehole's:
//   filemanagement/v1/reportInterval/projectId/{p}/boreholeId/{b}; the project's: .../projectId/{p}):
//   POST adds the body to it, DELETE with a body removes the matching items; both answer the whole list.
// Locks
// - A lock (".../lock") carries the ids its path names: "box/{id}" as boxId, "borehole/{id}" as
//   boreholeId, "project/{id}" as projectId.
// - Editing rights: a POST whose body has isProjectLocked or isBoreholeLocked sets such a lock (the
//   project's mineral lock boreholemetadata/v1/lock/mineral/project/{p}, the spectral-classification
//   locks below boreholemetadata/v1/lock/spectralClassification/project/{p}, a borehole's segment editing
//   .../boreholeEditComplete/project/{p}/borehole/{b}/segments): false gives the caller the editing rights
//   (unlockedBy, automaticLockTime an hour ahead), true gives them up (lockedBy); isComplete and
//   unlockReason are kept. 201 with the lock, or 403 with it while another account has the rights.
//   Rights not given up end at automaticLockTime: the lock reads locked again.
//   A lock at "<p>/borehole/{b}" is also the item for boreholeId {b} of the list of locks at "<p>".
// - Such a lock, read or written (also as an item of a list), answers isMine: whether the caller has its
//   editing rights.
// What the service fills in
// - POST clientresources/v1/shares: shareUrl (the program's launch link for the project and borehole,
//   com.ralletec.mitatix://projectId/{p}/boreholeId/{b}), createdBy {_id, email} (the caller),
//   projectName and boreholeName (from clientresources/v1/project/{p} and .../project/{p}/borehole/{b}).
// - POST ".../workspace": accessControl.owner is the caller {_id, email, firstName, lastName}.
// - PUT ".../borehole/{b}/units" sets the body's fields (inFeet) on that borehole, in every spelling it
//   carries them (the boreholes hold inFeet and infeet).
// - An object stored by POST or PUT gives the annotation definitions (annotationDefinitions) and the
//   annotations (annotations) it lists an _id where they have none.
// Annotation group instances (boreholemetadata/v1/annotation/project/{p}/borehole/{b}/annotationgroups/{g})
// - are keyed by their annotationGroupId: one POSTed without an _id is given it;
// - a group {g} defined at .../project/{p}/annotationgroups has an instance on every borehole: reading,
//   writing or deleting it adds it, without annotations, where the borehole holds none;
// - ".../annotationgroups/{g}/instances" is the instance's annotations (their items by _id);
// - GET boreholemetadata/v1/annotation/project/{p}/annotationGroupInstances answers every borehole's
//   instances (the items of each .../project/{p}/borehole/{b}/annotationgroups), so it is always in step;
// - a write to an instance's annotations (below ".../annotationgroups/{g}/instances"), or an instance
//   POSTed with annotations, leaves it with unpublished changes (hasUnpublishedChanges);
// - an instance POSTed where its borehole has a published version of the group (see below) has hasPublished;
// - POST .../project/{p}/annotationgroups/{g}/publish with boreholeIds keeps each of those boreholes'
//   annotations as the instance's published version (".../annotationgroups/{g}/versions/published",
//   read as {annotations}) and sets hasPublished, without unpublished changes; ".../unpublish" drops the
//   published version (hasPublished false, its annotations unpublished changes). Both answer
//   {boreholes: [the instances changed]}.
// Photo upload jobs (jobmanager)
// - POST jobmanager/v1/import/client/{c}/project/{p}/sensor/{s}/filetype/{f}/boreholejob with the import
//   request creates job {j} (held at jobmanager/v1/job/{j}) and answers it: _id and boreholeJobId {j},
//   status "pending", createdBy, dateCreated, and for each box of the request a sub-job (_id and boxJobId
//   the box's boxJobId) with status "pending".
// - GET jobmanager/v1/job/client/{c}/project/{p}/boreholejob/{j} answers [that job].
// - The bytes PUT at a sub-job's upload link (storage/uploads/{j}/{boxJob}.{ext}, see MicroServiceServer)
//   make it "complete" (completedDate); a pending job is "complete" once none of its sub-jobs is pending.
// - DELETE jobmanager/v1/job/{id} cancels that job or sub-job ("cancelled"; a job's sub-jobs with it,
//   but those complete) and answers the job.
// What the program writes to a box
// - PUT filemanagement/v1/imageproduct/box/{box}/sensor/{s}/product/{p} with a multipart body (a mask
//   upload) keeps the body's file at storage/images/{box}-{s}-{p}.{type} and makes the product's document
//   name it, so the product is answered with its link (and a new X-Date-Modified) as the shipped ones are.
// - QA/QC (boxmetadata/v1/borehole/{b}/qaqc/box, its item {box}): the non-null fields of a PUT to
//   ".../product/{p}/override" (coreMaskComplete as coreMaskCompleted), and the headers of an upload
//   (X-Pass-QAQC-Status, X-QAQC-Edit-Reason, X-Complete-Status: coreMaskQAQC, coreMaskEditReason,
//   coreMaskCompleted for the product that is the foreground of the box's core-mask hierarchy
//   ".../box/{box}/coremask"; boxMaskQAQC, boxMaskEditReason for any other) are set on the box's entry
//   for sensor {s}, with each flag's modified date (Unix milliseconds, as the program reads it) and who set it (boxQaqcer, coreQaqcer,
//   coreMasker); a completed or passed core mask is not rejected, a rejected one neither completed nor
//   passed; the box's own flags are its sensors' (all passed/completed, any rejected).
// - PUT boxmetadata/v1/box/{box}/imageOrientation {imageOrientation: degrees} writes it, as the data holds
//   it (a string, 0 to 270: -90 is "270"), onto boxmetadata/v1/box/{box} and the box's item in
//   boxmetadata/v1/borehole/{b}/box.
// - Each of these writes adds an entry to the box's audit log, auditingandlogging/v1/box/{box} (a box
//   without entries has []): _id, boxId, boreholeId, projectId, sensorId, user (the caller's username),
//   auditDate (Unix seconds), activityType ("Mask Saved", "QAQC Override", "Box Rotated") and message (the
//   product's name in the box's mask hierarchy, and what was set).
// What the service computes
// - GET boxmetadata/v1/maskingreport/user (the caller's masking report) from the QA/QC entries
//   (boxmetadata/v1/borehole/{b}/qaqc/box) of the boreholes (clientresources/v1/project/{p}/borehole) of the
//   caller's projects (clientresources/v1/project): rejected, the ids of boxes whose core mask is rejected;
//   incomplete, of those neither completed, rejected nor passed; totalCoreMaskQAQCOutstanding, the boxes completed and
//   not passed; totalQAQCPassedInLast60Days, per maskType ("Box Mask", "Core Mask") the count of boxes with a
//   sensor's mask passed, its modified date (Unix milliseconds) in the last 60 days.
// Spectral classification (minerallookup and the generation starts)
// - A borehole's classification mappings are one store: a PUT of minerallookup/v1/mineralClassification/
//   projectId/{p}/boreholeId/{b} (that borehole's list) or of .../projectId/{p} (a list, each item with its
//   boreholeId) replaces those boreholes' mappings in both, so the project's list and each borehole's answer
//   the same.
// - Product status (minerallookup/v1/mineralClassificationProduct/status/project/{p}/applied): a borehole's
//   entries are isOutOfDate once its mappings are written, until its products are generated (the data's
//   entries count as generated); with "?createChanges=true" an entry out of date carries changes
//   {boreholeId, projectId, sensorId, classificationGroup, reason}.
// - An empty POST to boreholemetadata/v1/lock/spectralClassification/project/{p} (the mosaic's product
//   dialog) or .../lock/mineral/project/{p}/generate (the project page's) starts the generation for the
//   boreholes whose lock in .../lock/spectralClassification/project/{p} isComplete and whose entries are out
//   of date: it answers their ids, and their entries are up to date from then on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MicroServices
{
    public partial class DocumentStore
    {
        private const string LaunchLink = "com.ralletec.mitatix://";
        private const string JobPath = "jobmanager/v1/job/";
        private static readonly Regex IntervalList = new Regex("^filemanagement/v1/reportInterval/projectId/[^/]+(/boreholeId/[^/]+)?$", RegexOptions.IgnoreCase);
        private static readonly Regex Units = new Regex("^(.+/borehole/[^/]+)/units$", RegexOptions.IgnoreCase);
        private static readonly Regex GroupInstances = new Regex("/project/[^/]+/borehole/[^/]+/annotationgroups$", RegexOptions.IgnoreCase);
        private static readonly Regex ProjectGroupInstances = new Regex("^(.+/project/[^/]+)/annotationGroupInstances$", RegexOptions.IgnoreCase);
        private static readonly Regex GroupInstance = new Regex("^(.+/project/([^/]+))/borehole/([^/]+)/annotationgroups/([^/]+)", RegexOptions.IgnoreCase);
        private static readonly Regex InstanceAnnotations = new Regex("^(.+/borehole/[^/]+/annotationgroups/[^/]+)/instances(/|$)", RegexOptions.IgnoreCase);
        private static readonly Regex Publishing = new Regex("^(.+/project/[^/]+)/annotationgroups/([^/]+)/(publish|unpublish)$", RegexOptions.IgnoreCase);
        private static readonly Regex ImportJob = new Regex("^jobmanager/v1/import/client/([^/]+)/project/([^/]+)/sensor/([^/]+)/filetype/([^/]+)/boreholejob$", RegexOptions.IgnoreCase);
        private static readonly Regex ImportStatus = new Regex("^jobmanager/v1/job/client/[^/]+/project/[^/]+/boreholejob/([^/]+)$", RegexOptions.IgnoreCase);
        private static readonly Regex Upload = new Regex("^storage/uploads/([^/]+)/([^/.]+)", RegexOptions.IgnoreCase);
        private static readonly Regex ListedLock = new Regex("^(.+)/borehole/([^/]+)$", RegexOptions.IgnoreCase);
        private static readonly string[] RightsFields = { "isProjectLocked", "isBoreholeLocked" };
        private const string AuditPath = "auditingandlogging/v1/box/";
        private const string MaskingReport = "boxmetadata/v1/maskingreport/user";
        private static readonly Regex ImageProduct = new Regex("^(filemanagement/v1/imageproduct/box/([^/]+)/sensor/([^/]+)/product/([^/]+))(/override)?$", RegexOptions.IgnoreCase);
        private static readonly Regex Orientation = new Regex("^boxmetadata/v1/box/([^/]+)/imageOrientation$", RegexOptions.IgnoreCase);
        private static readonly Regex BoxQaqcList = new Regex("^boxmetadata/v1/borehole/[^/]+/qaqc/box$", RegexOptions.IgnoreCase);
        private static readonly Regex BoxList = new Regex("^boxmetadata/v1/borehole/[^/]+/box$", RegexOptions.IgnoreCase);
        // A QA/QC flag, its modified date and who set it.
        private static readonly string[][] QaqcFlags =
        {
            new[] { "boxMaskQAQC", "boxMaskQAQCModifiedDate", "boxQaqcer" }, new[] { "coreMaskQAQC", "coreMaskQAQCModifiedDate", "coreQaqcer" },
            new[] { "coreMaskCompleted", "coreMaskCompletedModifiedDate", "coreMasker" }, new[] { "coreMaskRejected", "coreMaskRejectedModifiedDate", "coreQaqcer" },
        };
        private static readonly Encoding Bytes = Encoding.GetEncoding(28591);   // one char per byte

        private Reply GetByRule(string path, DateTime now)
        {
            AddGroupInstance(path, now);
            var project = ProjectGroupInstances.Match(path);
            if (project.Success)
            {
                var lists = _documents.Where(d => d.Key.StartsWith(project.Groups[1].Value + "/borehole/", StringComparison.OrdinalIgnoreCase)
                                                  && GroupInstances.IsMatch(d.Key) && d.Value.Json is JArray).Select(d => d.Value).ToList();
                return new Reply(200, new JArray(lists.SelectMany(l => l.Json).Select(i => i.DeepClone())), lists.Select(l => l.Modified).DefaultIfEmpty(now).Max());
            }
            if (path.StartsWith(AuditPath, StringComparison.OrdinalIgnoreCase) && path.IndexOf('/', AuditPath.Length) < 0 && Find(path) == null) return new Reply(200, new JArray(), now);
            if (path.Equals(MaskingReport, StringComparison.OrdinalIgnoreCase)) return UserMaskingReport(now);
            var status = ImportStatus.Match(path);
            if (!status.Success) return null;
            var job = Find(JobPath + status.Groups[1].Value);
            return job == null ? NotFound(path) : new Reply(200, new JArray(job.Item.DeepClone()), job.Document.Modified);
        }

        private Reply SaveByRule(string path, Document body, JObject user, bool isPost, DateTime now)
        {
            AddGroupInstance(path, now);
            AnnotationsChanged(path);
            var request = body.Json as JObject;
            var rights = request == null ? null : RightsFields.FirstOrDefault(f => request.GetValue(f, StringComparison.OrdinalIgnoreCase) != null);
            if (isPost && rights != null) return SetRights(path, request, rights, user, now);
            var classification = SaveClassification(path, body, isPost, now);
            if (classification != null) return classification;
            if (isPost && request != null && IntervalList.IsMatch(path))
            {
                if (!(Find(path + "/all-intervals")?.Item is JArray)) _documents[path + "/all-intervals"] = new Document { Json = new JArray() };
                var list = Find(path + "/all-intervals");
                Add(path, (JArray)list.Item, request, user);
                list.Document.Modified = now;
                return new Reply(200, list.Item.DeepClone(), now);
            }
            var publishing = Publishing.Match(path);
            if (isPost && request != null && publishing.Success) return Publish(publishing, request, now);
            var units = Units.Match(path);
            if (!isPost && request != null && units.Success)
            {
                if (!(Find(units.Groups[1].Value)?.Item is JObject borehole)) return NotFound(units.Groups[1].Value);
                foreach (var field in request.Properties())
                {
                    var spellings = borehole.Properties().Where(p => p.Name.Equals(field.Name, StringComparison.OrdinalIgnoreCase)).ToList();
                    if (spellings.Count == 0) borehole[field.Name] = field.Value.DeepClone();
                    foreach (var spelling in spellings) spelling.Value = field.Value.DeepClone();
                }
                Find(units.Groups[1].Value).Document.Modified = now;
                return new Reply(200, borehole.DeepClone(), now);
            }
            var product = ImageProduct.Match(path);
            var saved = !isPost && product.Success ? SaveProduct(product, body, user, now) : null;
            if (saved != null) return saved;
            var orientation = Orientation.Match(path);
            if (!isPost && request != null && orientation.Success) return Rotate(orientation.Groups[1].Value, request, user, now);
            var import = ImportJob.Match(path);
            if (!isPost || request == null || !import.Success) return null;

            var id = NewId();
            var job = new JObject
            {
                ["_id"] = id, ["boreholeJobId"] = id, ["clientId"] = import.Groups[1].Value, ["projectId"] = import.Groups[2].Value,
                ["sensorId"] = int.Parse(import.Groups[3].Value), ["fileTypeId"] = int.Parse(import.Groups[4].Value), ["importType"] = "interactive",
                ["status"] = "pending", ["createdBy"] = user["username"], ["dateCreated"] = (long)(now - Epoch).TotalSeconds,
                ["boreholeId"] = FieldOf(request, "boreholeId"),
            };
            job["boxes"] = new JArray(((FieldOf(request, "boxes") as JArray) ?? new JArray()).Select(box =>
            {
                var subJob = (JObject)job.DeepClone();
                subJob.Remove("boxes");
                subJob.Remove("boreholeId");
                subJob["_id"] = subJob["boxJobId"] = (string)FieldOf(box, "boxJobId") ?? NewId();
                foreach (var name in new[] { "boxId", "boxNumber", "boxName", "boxStart", "boxEnd" }) subJob[name] = FieldOf(box, name);
                return subJob;
            }));
            _documents[JobPath + id] = new Document { Json = job, Modified = now };
            return new Reply(200, job.DeepClone(), now);
        }

        // Spectral classification: one store of mappings, the product status and its generation (see the rules at the top).
        private const string MappingsPath = "minerallookup/v1/mineralClassification/projectId/";
        private const string StatusPath = "minerallookup/v1/mineralClassificationProduct/status/project/";
        private static readonly Regex ClassificationMappings = new Regex("^minerallookup/v1/mineralClassification/projectId/([^/]+)(/boreholeId/([^/]+))?$", RegexOptions.IgnoreCase);
        private static readonly Regex ProductStatus = new Regex("^minerallookup/v1/mineralClassificationProduct/status/project/[^/]+/applied$", RegexOptions.IgnoreCase);
        private static readonly Regex ProductGeneration = new Regex("^boreholemetadata/v1/lock/(spectralClassification/project/(?<p>[^/]+)|mineral/project/(?<p>[^/]+)/generate)$", RegexOptions.IgnoreCase);

        /// <summary>A PUT of mappings (a borehole's or, by boreholeId, the project's) or an empty POST that starts a generation; null for anything else.</summary>
        private Reply SaveClassification(string path, Document body, bool isPost, DateTime now)
        {
            var mappings = ClassificationMappings.Match(path);
            if (!isPost && mappings.Success && body.Json is JArray items)
            {
                var projectId = mappings.Groups[1].Value;
                if (!(Find(MappingsPath + projectId)?.Item is JArray project)) _documents[MappingsPath + projectId] = new Document { Json = project = new JArray() };
                var written = items.GroupBy(i => mappings.Groups[3].Success ? mappings.Groups[3].Value : (string)FieldOf(i, "boreholeId"), StringComparer.OrdinalIgnoreCase);
                foreach (var borehole in written)
                {
                    foreach (var old in project.Where(i => string.Equals((string)FieldOf(i, "boreholeId"), borehole.Key, StringComparison.OrdinalIgnoreCase)).ToList()) old.Remove();
                    foreach (var item in borehole) project.Add(item.DeepClone());
                    _documents[MappingsPath + projectId + "/boreholeId/" + borehole.Key] = new Document { Json = new JArray(borehole.Select(i => i.DeepClone())), Modified = now };
                    SetOutOfDate(projectId, borehole.Key, true, now);
                }
                _documents[MappingsPath + projectId].Modified = now;
                return new Reply(200, Find(path).Item.DeepClone(), now);
            }
            var generation = ProductGeneration.Match(path);
            if (!isPost || body.Json != null || body.Raw != null || !generation.Success) return null;
            var projectLocks = (Find("boreholemetadata/v1/lock/spectralClassification/project/" + generation.Groups["p"].Value)?.Item as JArray) ?? new JArray();
            // The complete boreholes are generated; those that were out of date are named as started.
            var started = projectLocks.Where(l => (bool?)FieldOf(l, "isComplete") == true).Select(l => (string)FieldOf(l, "boreholeId"))
                .Where(b => SetOutOfDate(generation.Groups["p"].Value, b, false, now)).ToList();
            return new Reply(200, new JArray(started), now);
        }

        /// <summary>Sets isOutOfDate on the borehole's entries of the project's product status; answers whether one was out of date.</summary>
        private bool SetOutOfDate(string projectId, string boreholeId, bool outOfDate, DateTime now)
        {
            var status = Find(StatusPath + projectId + "/applied");
            var entries = ((status?.Item as JArray) ?? new JArray()).OfType<JObject>().Where(e => string.Equals((string)FieldOf(e, "boreholeId"), boreholeId, StringComparison.OrdinalIgnoreCase)).ToList();
            var wasOutOfDate = entries.Any(e => (bool?)FieldOf(e, "isOutOfDate") == true);
            foreach (var entry in entries) SetField(entry, "isOutOfDate", outOfDate);
            if (entries.Count > 0) status.Document.Modified = now;
            return wasOutOfDate;
        }

        /// <summary>The product status with "?createChanges=true": each entry out of date carries its changes and their reason; null for anything else.</summary>
        private Reply StatusWithChanges(string path, string query)
        {
            var status = ProductStatus.IsMatch(path) && Regex.IsMatch(query ?? "", "[?&]createChanges=true", RegexOptions.IgnoreCase) ? Find(path) : null;
            if (!(status?.Item is JArray entries)) return null;
            var answer = (JArray)entries.DeepClone();
            foreach (var entry in answer.OfType<JObject>().Where(e => (bool?)FieldOf(e, "isOutOfDate") == true))
            {
                SetField(entry, "changes", new JObject
                {
                    ["boreholeId"] = FieldOf(entry, "boreholeId"), ["projectId"] = FieldOf(entry, "projectId"), ["sensorId"] = FieldOf(entry, "sensorId"),
                    ["classificationGroup"] = FieldOf(entry, "classificationGroup")?.DeepClone(), ["reason"] = "The classification mapping was changed after the products were generated",
                });
            }
            return new Reply(200, answer, status.Document.Modified);
        }

        private Reply DeleteByRule(string path, Document body, DateTime now)
        {
            AddGroupInstance(path, now);
            AnnotationsChanged(path);
            if (body.Json is JObject pattern && IntervalList.IsMatch(path))
            {
                var list = Find(path + "/all-intervals");
                if (!(list?.Item is JArray intervals)) return new Reply(200, new JArray(), now);
                foreach (var item in intervals.Where(i => Matches(i, pattern)).ToList()) item.Remove();
                list.Document.Modified = now;
                return new Reply(200, intervals.DeepClone(), now);
            }
            if (!path.StartsWith(JobPath, StringComparison.OrdinalIgnoreCase) || path.IndexOf('/', JobPath.Length) >= 0) return null;

            var id = path.Substring(JobPath.Length);
            var job = Jobs().FirstOrDefault(j => string.Equals((string)j.Json["_id"], id, StringComparison.OrdinalIgnoreCase)
                                                 || j.Json["boxes"]?.Any(b => string.Equals((string)b["_id"], id, StringComparison.OrdinalIgnoreCase)) == true);
            if (job == null) return NotFound(path);
            var whole = string.Equals((string)job.Json["_id"], id, StringComparison.OrdinalIgnoreCase);
            if (whole) job.Json["status"] = "cancelled";
            foreach (var box in job.Json["boxes"].Where(b => whole ? (string)b["status"] != "complete" : string.Equals((string)b["_id"], id, StringComparison.OrdinalIgnoreCase)))
            {
                box["status"] = "cancelled";
            }
            job.Modified = now;
            return new Reply(200, job.Json.DeepClone(), now);
        }

        /// <summary>The storage key a sub-job's file is uploaded to, or null when there is no such sub-job.</summary>
        public string UploadKey(string jobId, string boxJobId, string contentType)
        {
            lock (_gate)
            {
                var job = Find(JobPath + jobId)?.Item;
                if (job?["boxes"]?.Any(b => string.Equals((string)b["_id"], boxJobId, StringComparison.OrdinalIgnoreCase)) != true) return null;
                return $"storage/uploads/{jobId}/{boxJobId}.{(contentType ?? "image/jpeg").Split('/').Last()}";
            }
        }

        private void Uploaded(string path, DateTime now)
        {
            var upload = Upload.Match(path);
            var job = upload.Success ? Find(JobPath + upload.Groups[1].Value) : null;
            var box = job?.Item["boxes"]?.FirstOrDefault(b => string.Equals((string)b["_id"], upload.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
            if (box == null) return;
            box["status"] = "complete";
            box["completedDate"] = (long)(now - Epoch).TotalSeconds;
            if ((string)job.Item["status"] == "pending" && job.Item["boxes"].All(b => (string)b["status"] != "pending")) job.Item["status"] = "complete";
            job.Document.Modified = now;
        }

        private IEnumerable<Document> Jobs()
            => _documents.Where(d => d.Key.StartsWith(JobPath, StringComparison.OrdinalIgnoreCase) && d.Value.Json is JObject).Select(d => d.Value);

        private Reply SetRights(string path, JObject request, string field, JObject user, DateTime now)
        {
            var name = (string)user["username"];
            var found = Find(path);
            var current = View(found?.Item, null) as JObject;
            var holder = (bool?)current?.GetValue(field, StringComparison.OrdinalIgnoreCase) == false ? (string)current.GetValue("unlockedBy", StringComparison.OrdinalIgnoreCase) : null;
            if (holder != null && !holder.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return new Reply(403, View(found.Item, user), found.Document.Modified);
            }
            var locked = (bool)request.GetValue(field, StringComparison.OrdinalIgnoreCase);
            var update = new JObject { [field] = locked };
            foreach (var kept in new[] { "isComplete", "unlockReason" })
            {
                if (request.GetValue(kept, StringComparison.OrdinalIgnoreCase) is JToken value) update[kept] = value;
            }
            update[locked ? "lockedBy" : "unlockedBy"] = name;
            if (!locked) update["automaticLockTime"] = (long)(now + LockLifetime - Epoch).TotalSeconds;
            var stored = (JObject)Store(path, found, update, now);
            var listed = ListedLock.Match(path);
            var list = listed.Success ? Find(listed.Groups[1].Value) : null;
            var item = (list?.Item as JArray)?.OfType<JObject>().FirstOrDefault(i => string.Equals((string)FieldOf(i, "boreholeId"), listed.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
            if (item != null)
            {
                item.Merge(update, MergeSettings);
                list.Document.Modified = now;
            }
            foreach (var held in new[] { stored, item }.Where(h => h != null && locked)) RemoveFields(held, "unlockedBy", "automaticLockTime");
            return new Reply(201, View(stored, user), now);
        }

        /// <summary>Editing-rights locks as the caller sees them: expired rights read locked, isMine set; anything else as it is.</summary>
        private static JToken View(JToken json, JObject user)
        {
            if (json is JArray list) return new JArray(list.Select(i => View(i, user)));
            var field = json is JObject o ? RightsFields.FirstOrDefault(f => o.GetValue(f, StringComparison.OrdinalIgnoreCase) != null) : null;
            if (field == null) return json;
            var view = (JObject)json.DeepClone();
            var until = (double?)view.GetValue("automaticLockTime", StringComparison.OrdinalIgnoreCase);
            if (until != null && until <= (DateTime.UtcNow - Epoch).TotalSeconds)
            {
                SetField(view, field, true);
                RemoveFields(view, "unlockedBy", "automaticLockTime");
            }
            var unlockedBy = (string)view.GetValue("unlockedBy", StringComparison.OrdinalIgnoreCase);
            SetField(view, "isMine", (bool?)view.GetValue(field, StringComparison.OrdinalIgnoreCase) == false && unlockedBy != null
                                     && unlockedBy.Equals((string)user?["username"], StringComparison.OrdinalIgnoreCase));
            return view;
        }

        private static void RemoveFields(JObject item, params string[] names)
        {
            foreach (var property in item.Properties().Where(p => names.Contains(p.Name, StringComparer.OrdinalIgnoreCase)).ToList()) property.Remove();
        }

        /// <summary>Sets the ids a lock's path names ("box/{id}" as boxId, ...).</summary>
        private static void IdsOf(string path, JObject item)
        {
            var segments = path.Split('/');
            for (var i = 0; i + 1 < segments.Length; i++)
            {
                if (new[] { "box", "borehole", "project" }.Contains(segments[i], StringComparer.OrdinalIgnoreCase)) SetField(item, segments[i].ToLowerInvariant() + "Id", segments[i + 1]);
            }
        }

        private static bool AnswersList(string path)
            => path.EndsWith("/boxDepthPoint", StringComparison.OrdinalIgnoreCase) || path.EndsWith("/grouping", StringComparison.OrdinalIgnoreCase);

        /// <summary>Fills in what the service adds to a new item of the collection at the path.</summary>
        private void Complete(string path, JObject item, JObject user)
        {
            Identify(item);
            if (path.Equals("clientresources/v1/shares", StringComparison.OrdinalIgnoreCase))
            {
                var projectId = (string)FieldOf(item, "projectId");
                var boreholeId = (string)FieldOf(item, "boreholeId");
                item["shareUrl"] = LaunchLink + "projectId/" + projectId + (boreholeId == null ? "" : "/boreholeId/" + boreholeId);
                item["createdBy"] = new JObject { ["_id"] = user["_id"], ["email"] = user["email"] };
                item["projectName"] = Find("clientresources/v1/project/" + projectId)?.Item["projectName"];
                item["boreholeName"] = boreholeId == null ? null : Find($"clientresources/v1/project/{projectId}/borehole/{boreholeId}")?.Item["boreholeName"];
            }
            else if (path.EndsWith("/workspace", StringComparison.OrdinalIgnoreCase))
            {
                var access = FieldOf(item, "accessControl") as JObject ?? new JObject();
                SetField(access, "owner", new JObject { ["_id"] = user["_id"], ["email"] = user["email"], ["firstName"] = user["firstName"], ["lastName"] = user["lastName"] });
                SetField(item, "accessControl", access);
            }
            else if (GroupInstances.IsMatch(path))
            {
                if (string.IsNullOrEmpty((string)item["_id"])) item["_id"] = FieldOf(item, "annotationGroupId");
                if ((FieldOf(item, "annotations") as JArray)?.Count > 0) SetField(item, "hasUnpublishedChanges", true);
                if (_documents.ContainsKey($"{path}/{item["_id"]}/versions/published")) SetField(item, "hasPublished", true);
            }
        }

        /// <summary>Gives the annotation definitions and annotations the item lists an _id where they have none.</summary>
        private void Identify(JObject item)
        {
            foreach (var element in new[] { "annotationDefinitions", "annotations" }.Select(n => item.GetValue(n, StringComparison.OrdinalIgnoreCase)).OfType<JArray>().SelectMany(a => a).OfType<JObject>())
            {
                if (string.IsNullOrEmpty((string)element["_id"])) element["_id"] = NewId();
            }
        }

        /// <summary>Adds a project's annotation group to a borehole, without annotations, where the path reaches it and the borehole has none.</summary>
        private void AddGroupInstance(string path, DateTime now)
        {
            var instance = GroupInstance.Match(path);
            if (!instance.Success || Find(instance.Value) != null || Find(instance.Groups[1].Value + "/annotationgroups/" + instance.Groups[4].Value) == null) return;
            Store(instance.Value, null, new JObject
            {
                ["_id"] = instance.Groups[4].Value, ["annotationGroupId"] = instance.Groups[4].Value, ["projectId"] = instance.Groups[2].Value,
                ["boreholeId"] = instance.Groups[3].Value, ["annotations"] = new JArray(),
            }, now);
        }

        /// <summary>An instance whose annotations the path writes has unpublished changes.</summary>
        private void AnnotationsChanged(string path)
        {
            var annotations = InstanceAnnotations.Match(path);
            if (annotations.Success && Find(annotations.Groups[1].Value)?.Item is JObject instance) SetField(instance, "hasUnpublishedChanges", true);
        }

        /// <summary>Publishes or unpublishes a group's instances on the request's boreholes; answers {boreholes}.</summary>
        private Reply Publish(Match publishing, JObject request, DateTime now)
        {
            var publish = publishing.Groups[3].Value.Equals("publish", StringComparison.OrdinalIgnoreCase);
            var changed = new JArray();
            foreach (var boreholeId in ((FieldOf(request, "boreholeIds") as JArray) ?? new JArray()).Select(b => (string)b))
            {
                var path = $"{publishing.Groups[1].Value}/borehole/{boreholeId}/annotationgroups/{publishing.Groups[2].Value}";
                AddGroupInstance(path, now);
                var found = Find(path);
                if (!(found?.Item is JObject instance)) continue;
                if (publish) _documents[path + "/versions/published"] = new Document { Json = new JObject { ["annotations"] = (FieldOf(instance, "annotations") ?? new JArray()).DeepClone() }, Modified = now };
                else _documents.Remove(path + "/versions/published");
                SetField(instance, "hasPublished", publish);
                SetField(instance, "hasUnpublishedChanges", !publish);
                found.Document.Modified = now;
                changed.Add(instance.DeepClone());
            }
            return new Reply(200, new JObject { ["boreholes"] = changed }, now);
        }

        /// <summary>
        /// A product's upload (a multipart body: its file kept below storage/ and named by the product, the
        /// upload's QA/QC headers applied) or override (its QA/QC fields applied; the override is kept as its
        /// own document too, so null is answered); each logged on the box.
        /// </summary>
        private Reply SaveProduct(Match product, Document body, JObject user, DateTime now)
        {
            string source = product.Groups[1].Value, box = product.Groups[2].Value, sensor = product.Groups[3].Value;
            var mask = MaskOf(box, source);
            var name = mask?.Item2 ?? "Product " + product.Groups[4].Value;
            if (product.Groups[5].Success)
            {
                if (!(body.Json is JObject fields)) return null;
                fields = (JObject)fields.DeepClone();
                if (fields.Property("coreMaskComplete") is JProperty complete) complete.Replace(new JProperty("coreMaskCompleted", complete.Value));
                Audit(box, sensor, user, "QAQC Override", name + ": " + ApplyQaqc(box, sensor, fields, user, now), now);
                return null;
            }
            var file = FilePart(body);
            if (file == null) return null;
            var key = $"storage/images/{box}-{sensor}-{product.Groups[4].Value}.{file.ContentType.Split('/').Last()}";
            _documents[key] = file;
            _documents[source] = new Document { Json = key, Modified = now };
            var prefix = mask?.Item1 == "coremask" ? "coreMask" : "boxMask";
            var headers = new JObject { [prefix + "QAQC"] = Flag(body.Headers?["X-Pass-QAQC-Status"]), [prefix + "EditReason"] = body.Headers?["X-QAQC-Edit-Reason"] };
            if (mask?.Item1 == "coremask") headers["coreMaskCompleted"] = Flag(body.Headers?["X-Complete-Status"]);
            var set = ApplyQaqc(box, sensor, headers, user, now);
            Audit(box, sensor, user, "Mask Saved", name + " saved" + (set.Length > 0 ? ": " + set : ""), now);
            return new Reply(200, new JObject(), now);
        }

        private static JToken Flag(string header) => bool.TryParse(header, out var flag) ? (JToken)flag : null;

        /// <summary>The first file of a multipart body (its bytes and content type), or null when it has none.</summary>
        private static Document FilePart(Document body)
        {
            var boundary = Regex.Match(body.ContentType ?? "", "multipart/.*boundary=\"?([^\";]+)", RegexOptions.IgnoreCase).Groups[1].Value;
            if (body.Raw == null || boundary.Length == 0) return null;
            foreach (var part in Bytes.GetString(body.Raw).Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                var head = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (head < 0 || part.IndexOf("filename=", 0, head, StringComparison.OrdinalIgnoreCase) < 0) continue;
                var type = Regex.Match(part.Substring(0, head), "Content-Type:\\s*([^\\s;]+)", RegexOptions.IgnoreCase).Groups[1].Value;
                return new Document { Raw = Bytes.GetBytes(part.Substring(head + 4, part.Length - head - 6)), ContentType = type.Length > 0 ? type : "application/octet-stream", Modified = body.Modified };
            }
            return null;
        }

        /// <summary>The box's mask hierarchy ("coremask" or "boxmask") whose foreground is the product, with the product's name there; null when neither.</summary>
        private Tuple<string, string> MaskOf(string box, string source)
        {
            foreach (var kind in new[] { "coremask", "boxmask" })
            {
                var sensors = FieldOf(Find($"filemanagement/v1/imageproduct/box/{box}/{kind}")?.Item, "sensors") as JArray;
                var foreground = sensors?.Select(s => FieldOf(s, "foreground")).FirstOrDefault(f => string.Equals((string)FieldOf(f, "source"), source, StringComparison.OrdinalIgnoreCase));
                if (foreground != null) return Tuple.Create(kind, (string)FieldOf(foreground, "displayName"));
            }
            return null;
        }

        /// <summary>Sets the fields given (not null) on the box's QA/QC entry for the sensor (see the rules at the top); answers what was set.</summary>
        private string ApplyQaqc(string boxId, string sensorId, JObject fields, JObject user, DateTime now)
        {
            var given = fields.Properties().Where(p => (p.Value as JValue)?.Value != null).ToList();
            var set = string.Join(", ", given.Select(p => p.Name + " " + p.Value.ToString(Formatting.None)));
            var found = ItemsIn(BoxQaqcList, boxId).FirstOrDefault();
            if (given.Count == 0 || !(found?.Item is JObject box)) return set;
            if (!(box["sensor"] is JArray sensors)) box["sensor"] = sensors = new JArray();
            var sensor = sensors.OfType<JObject>().FirstOrDefault(s => (string)s["sensorId"] == sensorId);
            if (sensor == null) sensors.Add(sensor = new JObject { ["sensorId"] = int.Parse(sensorId, CultureInfo.InvariantCulture) });
            var seconds = UnixSeconds(now);
            var person = new JObject { ["_id"] = user["_id"], ["username"] = user["username"], ["firstName"] = user["firstName"], ["lastName"] = user["lastName"], ["email"] = user["email"] };
            foreach (var field in given)
            {
                sensor[field.Name] = field.Value.DeepClone();
                var flag = QaqcFlags.FirstOrDefault(f => f[0] == field.Name);
                if (flag == null) continue;
                sensor[flag[1]] = seconds * 1000;
                sensor[flag[2]] = person.DeepClone();
            }
            if ((bool?)fields["coreMaskRejected"] == true) sensor["coreMaskCompleted"] = sensor["coreMaskQAQC"] = false;
            else if ((bool?)fields["coreMaskCompleted"] == true || (bool?)fields["coreMaskQAQC"] == true) sensor["coreMaskRejected"] = false;
            sensor["dateModified"] = box["dateModified"] = seconds;
            foreach (var flag in QaqcFlags.Take(3)) box[flag[0]] = sensors.All(s => (bool?)s[flag[0]] ?? true);
            box["coreMaskRejected"] = sensors.Any(s => (bool?)s["coreMaskRejected"] ?? false);
            found.Document.Modified = now;
            return set;
        }

        /// <summary>The caller's masking report, from the QA/QC entries of the boxes of the boreholes of the caller's projects (see the rules at the top).</summary>
        private Reply UserMaskingReport(DateTime now)
        {
            var lists = ((Find("clientresources/v1/project")?.Item as JArray) ?? new JArray())
                .SelectMany(p => (Find($"clientresources/v1/project/{p["_id"]}/borehole")?.Item as JArray) ?? new JArray())
                .Select(b => Find($"boxmetadata/v1/borehole/{b["_id"]}/qaqc/box")).Where(f => f?.Item is JArray).ToList();
            var boxes = lists.SelectMany(l => l.Item).OfType<JObject>().ToList();
            var since = UnixSeconds(now.AddDays(-60)) * 1000;
            bool Is(JObject box, string flag) => (bool?)box[flag] == true;
            JObject Passed(string maskType, string flag) => new JObject
            {
                ["maskType"] = maskType, ["count"] = boxes.Count(b => (b["sensor"] as JArray)?.Any(s => (bool?)s[flag] == true && (long?)s[flag + "ModifiedDate"] >= since) == true),
            };
            var report = new JObject
            {
                ["rejected"] = new JArray(boxes.Where(b => Is(b, "coreMaskRejected")).Select(b => b["_id"])),
                ["incomplete"] = new JArray(boxes.Where(b => !Is(b, "coreMaskCompleted") && !Is(b, "coreMaskRejected") && !Is(b, "coreMaskQAQC")).Select(b => b["_id"])),
                ["totalCoreMaskQAQCOutstanding"] = boxes.Count(b => Is(b, "coreMaskCompleted") && !Is(b, "coreMaskQAQC")),
                ["totalQAQCPassedInLast60Days"] = new JArray(Passed("Box Mask", "boxMaskQAQC"), Passed("Core Mask", "coreMaskQAQC")),
            };
            return new Reply(200, report, lists.Select(l => l.Document.Modified).DefaultIfEmpty(now).Max());
        }

        /// <summary>Writes a box's orientation onto its document and its item in its borehole's list of boxes.</summary>
        private Reply Rotate(string boxId, JObject request, JObject user, DateTime now)
        {
            var box = Find("boxmetadata/v1/box/" + boxId);
            if (box == null) return NotFound("boxmetadata/v1/box/" + boxId);
            var degrees = (int)request.GetValue("imageOrientation", StringComparison.OrdinalIgnoreCase);
            foreach (var held in new[] { box }.Concat(ItemsIn(BoxList, boxId)))
            {
                SetField((JObject)held.Item, "imageOrientation", ((degrees % 360 + 360) % 360).ToString(CultureInfo.InvariantCulture));
                held.Document.Modified = now;
            }
            Audit(boxId, null, user, "Box Rotated", "image orientation set to " + degrees, now);
            return new Reply(200, box.Item.DeepClone(), now);
        }

        /// <summary>The items with the id in the collections whose paths match.</summary>
        private List<Found> ItemsIn(Regex collections, string id)
            => _documents.Keys.Where(k => collections.IsMatch(k)).Select(k => Find(k + "/" + id)).Where(f => f?.Collection != null).ToList();

        /// <summary>Adds an entry (who, when, what) to the box's audit log.</summary>
        private void Audit(string boxId, string sensorId, JObject user, string activity, string message, DateTime now)
        {
            if (!(Find(AuditPath + boxId)?.Item is JArray log)) _documents[AuditPath + boxId] = new Document { Json = log = new JArray() };
            var box = Find("clientresources/v1/box/" + boxId)?.Item;
            log.Add(new JObject
            {
                ["_id"] = NewId(), ["boxId"] = boxId, ["boreholeId"] = FieldOf(box, "boreholeId")?.DeepClone(), ["projectId"] = FieldOf(box, "projectId")?.DeepClone(),
                ["sensorId"] = sensorId == null ? null : (JToken)int.Parse(sensorId, CultureInfo.InvariantCulture), ["user"] = user["username"],
                ["auditDate"] = UnixSeconds(now), ["activityType"] = activity, ["message"] = message,
            });
            _documents[AuditPath + boxId].Modified = now;
        }

        /// <summary>The field of an item that a path segment names: a group instance's "instances" are its annotations.</summary>
        private static JToken FieldOfPath(JObject item, string segment)
            => segment.Equals("instances", StringComparison.OrdinalIgnoreCase) ? item.GetValue("annotations", StringComparison.OrdinalIgnoreCase) as JArray : null;
    }
}
