// Stand-in for Google.Cloud.Firestore: documents are JSON files under FIRESTORE_DATA (default: the folder
// firestore beside the program), one file a document: <projectId>/<collection>/<id>.json.
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Google.Cloud.Firestore
{
	public class FirestoreDb
	{
		public string Root { get; private set; }

		public static FirestoreDb Create(string projectId)
			=> new FirestoreDb { Root = Path.Combine(Environment.GetEnvironmentVariable("FIRESTORE_DATA") ?? Path.Combine(AppContext.BaseDirectory, "firestore"), projectId) };

		public CollectionReference Collection(string path) => new CollectionReference { Folder = Path.Combine(Root, path) };
	}

	public class CollectionReference
	{
		public string Folder { get; set; }

		public DocumentReference Document(string id) => new DocumentReference { File = Path.Combine(Folder, id + ".json"), Id = id };

		/// <summary>
		/// Ids here are 32 hex characters from a Guid, and any object is written through Json.NET.
		/// Real Firestore makes 20-character ids and needs FirestoreData types, dictionaries or
		/// anonymous types.
		/// </summary>
		public async Task<DocumentReference> AddAsync(object documentData)
		{
			var doc = Document(Guid.NewGuid().ToString("N"));
			await doc.SetAsync(documentData);
			return doc;
		}
	}

	public class DocumentReference
	{
		public string Id { get; set; }
		public string File { get; set; }

		public async Task<DocumentSnapshot> GetSnapshotAsync()
			=> new DocumentSnapshot { Id = Id, Json = System.IO.File.Exists(File) ? await System.IO.File.ReadAllTextAsync(File) : null };

		public async Task SetAsync(object documentData)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(File));
			await System.IO.File.WriteAllTextAsync(File, JsonConvert.SerializeObject(documentData, Formatting.Indented));
		}
	}

	public class DocumentSnapshot
	{
		public string Id { get; set; }
		public string Json { get; set; }
		public bool Exists => Json != null;

		public T ConvertTo<T>() => JsonConvert.DeserializeObject<T>(Json);
	}
}
