using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Talvezo.DotNet.Utils.Json;

/// <summary>
/// Reads a stream of concatenated JSON objects and merges them into one output object: the first
/// fields property is copied as it is, and the rows of every data array are appended to a single
/// array.
/// </summary>
public class StreamingRowsJsonWriter
{
    private readonly Stream _inputStream;
    private readonly string _fieldsProperty;
    private readonly string _dataProperty;
    private readonly int _bufferSize;
    private readonly JsonWriterOptions _writerOptions;
    private readonly int _flushEveryRows;

    // chunk size for reading input stream
    private const int ChunkSize = 128 * 1024;

    /// <summary>
    /// Creates a StreamingRowsJsonWriter with configurable options
    /// </summary>
    public StreamingRowsJsonWriter(
        Stream inputStream,
        string fieldsProperty = "fields",
        string dataProperty = "data",
        int bufferSize = ChunkSize,
        JsonWriterOptions? writerOptions = null,
        int flushEveryRows = 1000)
    {
        _inputStream = inputStream;
        _fieldsProperty = fieldsProperty;
        _dataProperty = dataProperty;
        _bufferSize = bufferSize;
        _writerOptions = writerOptions ?? new JsonWriterOptions { Indented = true };
        _flushEveryRows = flushEveryRows;
    }

    /// <summary>
    /// Writes the streaming input to a JSON file.
    /// </summary>
    public async Task<string> WriteJsonAsync(string outputFilePath)
    {
        // File.Create truncates an existing file.
        using var outputStream = File.Create(outputFilePath);

        var leftover = new MemoryStream();
        byte[] buffer = new byte[_bufferSize];
        int rowsSinceLastFlush = 0;

        bool fieldsWritten = false;
        bool dataStarted = false;

        var writer = new Utf8JsonWriter(outputStream, _writerOptions);

        try
        {
            writer.WriteStartObject();

            int bytesRead;
            // Bytes accumulate in leftover until they form one complete JSON document, so an
            // object split across reads is parsed only after its final chunk arrives.
            while ((bytesRead = await _inputStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                leftover.Write(buffer, 0, bytesRead);

                // Each pass takes the first complete document off the buffer; bytes of the next
                // object in the same buffer stay there for the next pass.
                while (TryParseJsonObject(leftover, out JsonDocument? doc))
                {
                    if (doc == null) break;

                    var root = doc.RootElement;
                    // fields is taken before data, so it is written first whatever its place.
                    foreach (var prop in root.EnumerateObject().OrderBy(p => p.Name != _fieldsProperty))
                    {
                        // fields that show up in later objects are ignored, so only the first
                        // occurrence is written.
                        if (prop.Name == _fieldsProperty && !fieldsWritten)
                        {
                            writer.WritePropertyName(_fieldsProperty);
                            root = prop.Value;
                            root.WriteTo(writer);
                            fieldsWritten = true;
                        }
                        else if (prop.Name == _dataProperty)
                        {
                            // The data array is opened only once and kept open across input
                            // objects. It is closed after the input ends.
                            if (!dataStarted)
                            {
                                writer.WritePropertyName(_dataProperty);
                                writer.WriteStartArray();
                                dataStarted = true;
                            }

                            root = prop.Value;
                            foreach (var row in root.EnumerateArray())
                            {
                                row.WriteTo(writer);
                                rowsSinceLastFlush++;

                                // Flushing every N rows limits how much the writer buffers in
                                // memory. With the default of 1000, 2500 rows give two mid-way
                                // flushes plus the final one.
                                if (rowsSinceLastFlush >= _flushEveryRows)
                                {
                                    await writer.FlushAsync();
                                    rowsSinceLastFlush = 0;
                                }
                            }
                        }
                    }
                }
            }

            // Bytes left that never formed a whole document are truncated or malformed input.
            if (Encoding.UTF8.GetString(leftover.ToArray()).Trim().Length > 0)
                throw new JsonException("The input ends with an incomplete or invalid JSON object.");

            // If no data property was ever seen, the output holds only fields, or is an empty
            // object.
            if (dataStarted)
                writer.WriteEndArray();

            writer.WriteEndObject();
            await writer.FlushAsync();

            return outputFilePath;
        }
        finally
        {
            if (writer != null)
                await writer.DisposeAsync();
        }
    }


    /// <summary>
    /// Succeeds when the buffered bytes start with a complete JSON document; after that only the
    /// bytes after it stay in the buffer. On failure the bytes are kept for the next read.
    /// </summary>
    private static bool TryParseJsonObject(MemoryStream leftover, out JsonDocument? doc)
    {
        doc = null;
        try
        {
            var bytes = leftover.ToArray();
            var reader = new Utf8JsonReader(bytes, isFinalBlock: false, state: default);
            if (!JsonDocument.TryParseValue(ref reader, out doc))
                return false;
            leftover.SetLength(0); // keep only what follows the document
            leftover.Write(bytes, (int)reader.BytesConsumed, bytes.Length - (int)reader.BytesConsumed);
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
