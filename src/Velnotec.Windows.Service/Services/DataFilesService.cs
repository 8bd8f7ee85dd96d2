/*
 * Persists one object of type T as a DPAPI-encrypted JSON file under the machine-wide application
 * data folder. Every save draws 16 fresh random entropy bytes and writes them ahead of the
 * protected bytes; loading splits the file at that offset and reverses the steps. The constructor
 * loads once, and any load failure or null result becomes new T(). Only assigning Data saves;
 * changing a property of the object it returns does not.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Velnotec.Windows.Service.Services;

public class DataFilesService<T> where T : new()
{
    private readonly string fileName;

    public T Data
    {
        get => data!;
        set
        {
            data = value;
            Save();
        }
    }

    private T data = default!;

    private readonly string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Velnotec");
    /// <summary>
    /// This is both the entropy length and the offset where the protected bytes start in the file;
    /// for example, a 200-byte protected blob gives a 216-byte file.
    /// </summary>
    private const int entropySize = 16;
    /// <summary>
    /// CurrentUser scope lets only the account that saved the file (the service's) decrypt it.
    /// </summary>
    private DataProtectionScope scope = DataProtectionScope.CurrentUser;

    public DataFilesService(string fileName)
    {
        if (!Directory.Exists(dataPath))
        {
            Directory.CreateDirectory(dataPath);
        }

        this.fileName = fileName;

        // A missing, unreadable or undecryptable file, or JSON of null, comes back as default and
        // is replaced below.
        this.data = LoadAndDecryptData();
    
        if (this.data is null)
        {
            this.data = new T();
        }
    }

    private byte[] CreateRandomEntropy(int size)
    {
        byte[] entropy = new byte[size];
        RandomNumberGenerator.Fill(entropy);
        return entropy;
    }

    public async Task SaveAsync()
    {
        string jsonString = JsonSerializer.Serialize<T>(Data!);
        byte[] array = new UTF8Encoding().GetBytes(jsonString);
        byte[] entropy = CreateRandomEntropy(entropySize);

        var result = ProtectedData.Protect(array, entropy, scope);

        // Writes the whole file and replaces any earlier content; Save does the same
        // synchronously.
        await File.WriteAllBytesAsync(Path.Combine(dataPath, fileName), [.. entropy, .. result], CancellationToken.None);
    }

    public void Save()
    {
        string jsonString = JsonSerializer.Serialize<T>(Data!);
        byte[] array = new UTF8Encoding().GetBytes(jsonString);
        byte[] entropy = CreateRandomEntropy(entropySize);

        var result = ProtectedData.Protect(array, entropy, scope);

        File.WriteAllBytes(Path.Combine(dataPath, fileName), [.. entropy, .. result]);
    }

    public async Task<T?> LoadAndDecryptDataAsync()
    {
        try
        {
            var jsonBytes = await File.ReadAllBytesAsync(Path.Combine(dataPath, fileName));

            var entropy = jsonBytes.Take(entropySize).ToArray();
            var json = jsonBytes.Skip(entropySize).Take(jsonBytes.Length - entropySize).ToArray();

            string jsonString = new UTF8Encoding().GetString(ProtectedData.Unprotect(json, entropy, scope));
            // An empty decrypted string yields default, which the constructor turns into a new T.
            if (string.IsNullOrEmpty(jsonString))
            {
                return default(T)!;
            }

            return JsonSerializer.Deserialize<T>(jsonString);
        }
        catch
        {
            return default(T)!;
        }
    }

    public T? LoadAndDecryptData()
    {
        try
        {
            var jsonBytes = File.ReadAllBytes(Path.Combine(dataPath, fileName));

            var entropy = jsonBytes.Take(entropySize).ToArray();
            var json = jsonBytes.Skip(entropySize).Take(jsonBytes.Length - entropySize).ToArray();

            string jsonString = new UTF8Encoding().GetString(ProtectedData.Unprotect(json, entropy, scope));
            if (string.IsNullOrEmpty(jsonString))
            {
                return default(T)!;
            }

            return JsonSerializer.Deserialize<T>(jsonString);
        }
        catch
        {
            return default(T)!;
        }
    }

    /// <summary>
    /// Removes only the file; Data stays in memory, and the next save writes it back.
    /// </summary>
    public void DeleteConfiguration()
    {
        File.Delete(Path.Combine(dataPath, fileName));
    }
}
