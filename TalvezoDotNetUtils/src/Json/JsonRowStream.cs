using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace Talvezo.DotNet.Utils.Json
{
    /// <summary>
    /// High-performance streaming JSON reader for large datasets with fields/data structure.
    /// Implements iterator pattern for memory-efficient row-by-row processing.
    /// NOT thread-safe - use from a single thread only.
    /// </summary>
    /// <typeparam name="TMeta">The type representing the fields/metadata structure</typeparam>
    /// <typeparam name="TRow">The type representing each data row (should extend List&lt;object&gt;)</typeparam>
    public class JsonRowStream<TMeta, TRow> : IDisposable
        where TRow : List<object>, new()
    {
        /// <summary>
        /// Expected JSON format example:
        /// {
        ///   "fields": [
        ///     {"name": "A", "scale": 0},
        ///     {"name": "B", "scale": 1},
        ///     {"name": "C", "scale": 0}
        ///   ],
        ///   "data": [
        ///     [1, 2.3, "c"],
        ///     [4, 5.5, "f"],
        ///     [7, 8.9, "i"]
        ///   ]
        /// }
        /// </summary>
        private const int MaxBufferSize = 10 * 1024 * 1024; // 10MB - maximum buffer size
        private const int BufferPadding = 64 * 1024; // 64KB padding for better performance
        private const int MinimumBufferThreshold = 10 * 1024; // 10KB - threshold for buffer refill
        private const string DefaultMetadataProperty = "fields";
        private const string DefaultDataProperty = "data";
        private const int DefaultBatchSize = 10000;
        private const long MaxFileSize = 5L * 1024 * 1024 * 1024; // 5GB - maximum file size
        private const long WarnFileSize = 1L * 1024 * 1024 * 1024; // 1GB - warning threshold for large files
        private const long MinFileSize = 3; // Minimum file size in bytes

        private readonly FileStream _fs;
        private readonly byte[] _buffer;
        private readonly int _bufferSize;
        private int _bytesInBuffer;
        private int _bufferOffset;
        private JsonReaderState _readerState;
        private readonly string _fieldsProperty;
        private readonly string _dataProperty;
        private bool _dataStarted;
        private bool _eofReached;
        private readonly ILogger? _logger;
        private int _rowsCount;
        private bool _disposed;
        private bool _refillRequested;

        // Cached JsonSerializerOptions to avoid repeated allocations and converter setup
        private readonly JsonSerializerOptions _jsonSerializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new DataMemberPropertyNameConverter() }
        };

        public JsonRowStream(string filePath, int? bufferSize = null, string fieldsProperty = DefaultMetadataProperty, string dataProperty = DefaultDataProperty, ILogger? logger = null)
        {
            _logger = logger;

            // Validate input parameters
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("File path cannot be null or empty", nameof(filePath));
            }

            if (!File.Exists(filePath))
            {
                var errorMessage = $"JSON file not found: {filePath}";
                _logger?.LogError(errorMessage);
                throw new FileNotFoundException(errorMessage, filePath);
            }

            try
            {
                _fs = File.OpenRead(filePath);

                // Validate file size
                ValidateFileSize(filePath, _fs.Length);

                // The BOM must be skipped before the first read, because Utf8JsonReader rejects a
                // BOM at the start of the data.
                SkipUtf8Bom(_fs);

                // Calculate optimal buffer size based on file size
                _bufferSize = CalculateBufferSize(bufferSize, _fs.Length);

                if (bufferSize.HasValue)
                {
                    _logger?.LogDebug("JsonRowStream - Using provided buffer size: {BufferSize} (capped at max: {MaxBufferSize})", _bufferSize, MaxBufferSize);
                }
                else
                {
                    _logger?.LogDebug("JsonRowStream - File size ({FileSize} bytes), calculated buffer size: {BufferSize} (max: {MaxBufferSize})",
                        _fs.Length, _bufferSize, MaxBufferSize);
                }

                _buffer = new byte[_bufferSize];

                // A single read may fill less than the whole buffer. Later refills take this
                // partly filled state into account.
                _bytesInBuffer = _fs.Read(_buffer, 0, _bufferSize);
                _logger?.LogDebug("JsonRowStream - Initial read: {BytesRead} bytes", _bytesInBuffer);

                _bufferOffset = 0;
                _readerState = new JsonReaderState();
                _fieldsProperty = fieldsProperty;
                _dataProperty = dataProperty;
                _dataStarted = false;
                _eofReached = false;
                _rowsCount = 0;

                _logger?.LogInformation("JsonRowStream - initialized for file: {FilePath}, FileSize: {FileSize}, BufferSize: {BufferSize}, InitialBytesRead: {BytesRead}, FieldsProperty: {FieldsProperty}, DataProperty: {DataProperty}",
                    filePath, _fs.Length, _bufferSize, _bytesInBuffer, fieldsProperty, dataProperty);
            }
            catch (UnauthorizedAccessException ex)
            {
                // The stream is closed before the exception is passed on, because an object whose
                // constructor failed is never returned to be disposed.
                _fs?.Dispose();
                _logger?.LogError(ex, "JsonRowStream - Access denied to JSON file: {FilePath}", filePath);
                throw;
            }
            catch (IOException ex)
            {
                _fs?.Dispose();
                _logger?.LogError(ex, "JsonRowStream - I/O error opening JSON file: {FilePath}", filePath);
                throw;
            }
            catch (Exception ex)
            {
                _fs?.Dispose();
                _logger?.LogError(ex, "JsonRowStream - Unexpected error initializing file: {FilePath}, Error: {ErrorType} - {Message}",
                    filePath, ex.GetType().Name, ex.Message);
                throw;
            }
        }

        private void ValidateFileSize(string filePath, long fileSize)
        {
            if (fileSize < MinFileSize)
            {
                var errorMessage = $"JSON file is too small (empty or corrupted): {filePath}. Size: {fileSize} bytes (minimum: {MinFileSize} bytes)";
                _logger?.LogError(errorMessage);
                throw new ArgumentOutOfRangeException(nameof(fileSize), errorMessage);
            }

            if (fileSize > MaxFileSize)
            {
                var errorMessage = $"JSON file is too large: {filePath}. Size: {fileSize:N0} bytes (maximum: {MaxFileSize:N0} bytes)";
                _logger?.LogError(errorMessage);
                throw new ArgumentOutOfRangeException(nameof(fileSize), errorMessage);
            }

            if (fileSize > WarnFileSize)
            {
                _logger?.LogWarning("JsonRowStream - Large file detected: {FilePath}. Size: {FileSize:N0} bytes (>{WarnThreshold:N0} bytes). Processing may be slow.",
                    filePath, fileSize, WarnFileSize);
            }
        }

        private static int CalculateBufferSize(int? providedBufferSize, long fileSize)
        {
            if (providedBufferSize.HasValue)
            {
                // A caller-supplied size is capped at 10MB but not padded.
                return Math.Min(providedBufferSize.Value, MaxBufferSize);
            }

            // Calculate buffer size based on file length, leaving room for the padding
            var bufferSizeBase = Math.Min(fileSize, MaxBufferSize - BufferPadding);
            var bufferSizeWithPadding = bufferSizeBase + BufferPadding;

            // The cast is within int range because the value cannot exceed MaxBufferSize.
            return (int)Math.Min(bufferSizeWithPadding, MaxBufferSize);
        }

        /// <summary>
        /// Number of data rows read so far
        /// </summary>
        public int RowsCount => _rowsCount;

        /// <summary>
        /// Reads the fields metadata from the JSON file.
        /// This method scans the file until it finds the fields property and deserializes it.
        /// After calling this method, you can use ReadNextBatch() to read data rows.
        /// </summary>
        /// <returns>The deserialized fields metadata</returns>
        public TMeta ReadFields()
        {
            ThrowIfDisposed();

            _logger?.LogInformation("JsonRowStream.ReadFields - Starting ReadFields() for type: {MetaType}", typeof(TMeta).Name);
            long dataPosition = -1;
            JsonReaderState dataState = default;

            while (!_eofReached)
            {
                var reader = new Utf8JsonReader(
                    new ReadOnlySpan<byte>(_buffer, _bufferOffset, _bytesInBuffer - _bufferOffset),
                    isFinalBlock: false,
                    state: _readerState);

                if (!FillBuffer(ref reader))
                {
                    _logger?.LogWarning("Failed to fill buffer during ReadFields()");
                    break;
                }

                var checkpoint = reader;
                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType.PropertyName)
                    {
                        var propertyName = reader.GetString();
                        _logger?.LogTrace("Found property: {PropertyName}", propertyName);

                        // Check for fields property
                        if (reader.ValueTextEquals(_fieldsProperty))
                        {
                            _logger?.LogDebug("Found fields property: {FieldsProperty}", _fieldsProperty);
                            // This moves onto the value token, so ParseValue reads the full array
                            // or object, including its nested content.
                            var lookahead = reader;
                            if (!lookahead.TrySkip() || !reader.Read()) // Move to the value following the property name
                            {
                                // The value is cut off at the buffer end, so the pass ends before
                                // the property name and the next fill reads the rest.
                                reader = checkpoint;
                                break;
                            }

                            try
                            {
                                // ParseValue needs the whole value inside the current span, which
                                // the check above has made sure of.
                                using var jsonDoc = JsonDocument.ParseValue(ref reader);
                                _logger?.LogDebug("Parsed JSON document for fields. Root element kind: {ElementKind}", jsonDoc.RootElement.ValueKind);

                                if (jsonDoc.RootElement.ValueKind == JsonValueKind.Array)
                                {
                                    _logger?.LogDebug("Fields is an array with {ElementCount} elements", jsonDoc.RootElement.GetArrayLength());
                                }

                                // Update offset after successfully parsing the JSON document
                                _readerState = reader.CurrentState;
                                // The offset and state advance past the whole fields value before
                                // deserializing. This lets later reads resume right after it, even
                                // though JsonDocument has already parsed the value.
                                _bufferOffset += (int)reader.BytesConsumed;

                                if (dataPosition >= 0)
                                {
                                    // The data came first, so reading goes back to its first row.
                                    _fs.Seek(dataPosition, SeekOrigin.Begin);
                                    _bytesInBuffer = 0;
                                    _bufferOffset = 0;
                                    _readerState = dataState;
                                    _dataStarted = true;
                                }

                                // Deserialize using cached options
                                var result = JsonSerializer.Deserialize<TMeta>(jsonDoc.RootElement, _jsonSerializerOptions);
                                _logger?.LogInformation("Successfully deserialized fields to type: {MetaType}", typeof(TMeta).Name);
                                return result;
                            }
                            catch (Exception ex)
                            {
                                _logger?.LogError(ex, "Failed to deserialize fields property to type: {MetaType}", typeof(TMeta).Name);
                                throw;
                            }
                        }

                        // Check for data property (early check for safety)
                        if (reader.ValueTextEquals(_dataProperty))
                        {
                            _logger?.LogDebug("Found data property: {DataProperty}", _dataProperty);
                            if (!reader.Read()) // Move to the value following the property name
                            {
                                // The value lies past the buffer end, so the pass ends before the
                                // property name and the next fill reads on.
                                reader = checkpoint;
                                break;
                            }
                            // Any data value that is not an array is rejected at once with
                            // InvalidOperationException.
                            if (reader.TokenType != JsonTokenType.StartArray)
                            {
                                var error = $"'{_dataProperty}' is not an array. Found token type: {reader.TokenType}";
                                _logger?.LogError(error);
                                throw new InvalidOperationException(error);
                            }

                            // The rows are passed over while the fields are looked for. Their
                            // start is kept so reading can go back there afterwards.
                            dataPosition = _fs.Position - _bytesInBuffer + _bufferOffset + reader.BytesConsumed;
                            dataState = reader.CurrentState;
                        }
                    }

                    checkpoint = reader;
                }

                // Handle end of data - update state and check for progress
                _readerState = reader.CurrentState;
                var bytesConsumed = (int)reader.BytesConsumed;
                _bufferOffset += bytesConsumed;

                // Check if we can make progress
                var remainingBytes = _bytesInBuffer - _bufferOffset;
                // A pass that consumed nothing stopped at a token cut off by the buffer end.
                _refillRequested = bytesConsumed == 0;
                // Every byte was consumed and the file is fully read, so there is nothing left to
                // parse.
                if (remainingBytes == 0 && _fs.Position >= _fs.Length)
                {
                    _logger?.LogDebug("Buffer exhausted and EOF reached, stopping");
                    _eofReached = true;
                    break;
                }

                // If no progress and no data, avoid infinite loop
                if (bytesConsumed == 0 && remainingBytes == 0)
                {
                    _logger?.LogWarning("Reader cannot make progress and buffer is exhausted, stopping to avoid infinite loop");
                    _eofReached = true;
                    break;
                }
            }

            // This is reached after the end of input, a failed fill, or a stall, without the
            // fields property ever being found.
            var errorMessage = $"Could not find '{_fieldsProperty}' in JSON.";
            _logger?.LogError(errorMessage);
            throw new InvalidOperationException(errorMessage);
        }

        /// <summary>
        /// Reads the next batch of data rows from the JSON file.
        /// Must call ReadFields() first to position the reader at the data section.
        /// Returns null when all data has been read.
        /// </summary>
        /// <param name="batchSize">Maximum number of rows to return in this batch</param>
        /// <returns>A list of row data, or null if no more data is available</returns>
        public List<TRow>? ReadNextBatch(int batchSize = DefaultBatchSize)
        {
            ThrowIfDisposed();

            _logger?.LogInformation("JsonRowStream.ReadNextBatch called with batchSize: {BatchSize}", batchSize);

            // When ReadFields was not called first, or did not reach the data section, this
            // searches forward for the data property.
            if (!_dataStarted)
            {
                _logger?.LogInformation("JsonRowStream.ReadNextBatchData not started, attempting to move to data section");
                if (!MoveToData())
                {
                    _logger?.LogWarning("JsonRowStream.ReadNextBatch - Failed to move to data section");
                    return null;
                }
            }

            if (_eofReached)
            {
                _logger?.LogInformation("JsonRowStream.ReadNextBatch - EOF reached, returning null");
                return null;
            }

            var results = new List<TRow>(batchSize);
            TRow? currentRow = null;

            while (!_eofReached)
            {
                var reader = new Utf8JsonReader(
                    new ReadOnlySpan<byte>(_buffer, _bufferOffset, _bytesInBuffer - _bufferOffset),
                    isFinalBlock: false,
                    state: _readerState);

                if (!FillBuffer(ref reader))
                {
                    _logger?.LogInformation("JsonRowStream.ReadNextBatch - Buffer fill failed, setting EOF");
                    _eofReached = true;
                    break;
                }

                while (reader.Read())
                {
                    switch (reader.TokenType)
                    {
                        // Each StartArray inside the data array starts a new row. An array nested
                        // within a row also begins a new row, which drops the values collected so
                        // far for that row.
                        case JsonTokenType.StartArray:
                            // Start of a new row
                            currentRow = new TRow();
                            break;

                        // A closing bracket with a row open ends that row. The row is added to the
                        // batch and the running total goes up.
                        case JsonTokenType.EndArray when currentRow != null:
                            // End of a row
                            results.Add(currentRow);
                            _rowsCount++;
                            currentRow = null;

                            // On a full batch the position is saved at once, so the next call goes
                            // on right after this row.
                            if (results.Count >= batchSize)
                            {
                                _logger?.LogTrace("Batch size reached: {BatchCount}/{BatchSize}, RowsCount: {RowsCount}", results.Count, batchSize, _rowsCount);
                                // Return when batch size is reached
                                _readerState = reader.CurrentState;
                                _bufferOffset += (int)reader.BytesConsumed;
                                return results;
                            }
                            break;

                        // A closing bracket with no row open closes the data array itself. The
                        // stream is marked at its end, and any rows collected are returned, even
                        // an empty list.
                        case JsonTokenType.EndArray when currentRow == null:
                            // End of data array - all data has been read
                            _logger?.LogDebug("End of data array reached. Final batch size: {BatchCount}, Total rows: {RowsCount}", results.Count, _rowsCount);
                            _readerState = reader.CurrentState;
                            _bufferOffset += (int)reader.BytesConsumed;
                            _eofReached = true;
                            return results; // Return the final batch (might be empty or have remaining rows)

                        default:
                            // Values found outside a row, between rows, are ignored.
                            if (currentRow != null)
                            {
                                // Process the primitive value
                                var value = ConvertJsonTokenToPrimitive(ref reader);
                                currentRow.Add(value);
                            }
                            break;
                    }
                }

                // Handle unprocessed partial row due to buffer limitation
                _readerState = reader.CurrentState;
                var bytesConsumed = (int)reader.BytesConsumed;
                _bufferOffset += bytesConsumed;
                // A pass that consumed nothing stopped at a token cut off by the buffer end.
                _refillRequested = bytesConsumed == 0;

                // Check if we can make progress
                var remainingBytes = _bytesInBuffer - _bufferOffset;
                if (remainingBytes == 0 && _fs.Position >= _fs.Length)
                {
                    _logger?.LogDebug("Buffer exhausted and EOF reached, stopping");
                    _eofReached = true;
                    break;
                }

                // If no progress and no data, avoid infinite loop
                if (bytesConsumed == 0 && remainingBytes == 0)
                {
                    _logger?.LogWarning("Reader cannot make progress and buffer is exhausted, stopping to avoid infinite loop");
                    _eofReached = true;
                    break;
                }
            }

            // Handle any partial row at the end - this indicates an issue with the JSON structure
            if (currentRow is not null && currentRow.Count > 0)
            {
                _logger?.LogWarning("JsonRowStream.ReadNextBatch - Incomplete row detected at end of data. Row has {ColumnCount} columns. This may indicate truncated or corrupted JSON data.", currentRow.Count);
                results.Add(currentRow);
                _rowsCount++;
            }

            _logger?.LogTrace("Returning batch with {BatchCount} rows", results.Count);

            // The result is null, never an empty list, when this path read no rows. Null means no
            // more data.
            return results.Count > 0 ? results : null;
        }

        /// <summary>
        /// Converts a JSON primitive token to a .NET primitive type.
        /// Supports: string, number (long/double), boolean, and null.
        /// </summary>
        /// <param name="reader">The JSON reader positioned at a primitive token</param>
        /// <returns>The converted value, or null if the token is null</returns>
        private static object? ConvertJsonTokenToPrimitive(ref Utf8JsonReader reader)
        {
            return reader.TokenType switch
            {
                JsonTokenType.String => reader.GetString()!,
                JsonTokenType.Number => reader.TryGetInt64(out var longValue) 
                    ? (object)longValue 
                    : reader.GetDouble(),
                JsonTokenType.True => true,
                JsonTokenType.False => false,
                JsonTokenType.Null => null,
                // Fallback for unexpected token types - should not occur with proper JSON
                _ => null
            };
        }

        /// <summary>
        /// Gets an enumerator that iterates through all data rows.
        /// Must call ReadFields() first to position the reader at the data section.
        /// </summary>
        /// <returns>An enumerator of data rows</returns>
        public IEnumerator<TRow> GetRowEnumerator(int batchSize = DefaultBatchSize)
        {
            _logger?.LogInformation("JsonRowStream - Starting row enumeration with batch size: {BatchSize}", batchSize);

            // The iterator is lazy. Nothing is read or logged until the first MoveNext, and each
            // batch is read only after the previous one has been yielded in full.
            while (true)
            {
                var batch = ReadNextBatch(batchSize);
                if (batch == null || batch.Count == 0)
                {
                    break;
                }

                foreach (var row in batch)
                {
                    yield return row;
                }

                // Clear the batch to help GC
                batch.Clear();
            }

            _logger?.LogInformation("JsonRowStream - Row enumeration completed. Total rows processed: {RowsCount}", _rowsCount);
        }

        private bool MoveToData()
        {
            _logger?.LogDebug("MoveToData() called");

            while (!_eofReached)
            {
                var reader = new Utf8JsonReader(
                    new ReadOnlySpan<byte>(_buffer, _bufferOffset, _bytesInBuffer - _bufferOffset),
                    isFinalBlock: false,
                    state: _readerState);

                if (!FillBuffer(ref reader))
                {
                    _logger?.LogWarning("Failed to fill buffer in MoveToData()");
                    return false;
                }

                var checkpoint = reader;
                while (reader.Read())
                {
                    // The property is matched on its raw UTF-8 text and is case-sensitive, unlike
                    // the case-insensitive deserializer options.
                    if (reader.TokenType == JsonTokenType.PropertyName && reader.ValueTextEquals(_dataProperty))
                    {
                        _logger?.LogDebug("Found data property in MoveToData()");
                        if (!reader.Read()) // Move to the value of the data property
                        {
                            // The value lies past the buffer end, so the pass ends before the
                            // property name and the next fill reads on.
                            reader = checkpoint;
                            break;
                        }
                        // The value must be an array, or InvalidOperationException is thrown.
                        if (reader.TokenType != JsonTokenType.StartArray)
                        {
                            var error = $"'{_dataProperty}' is not an array in MoveToData(). Found: {reader.TokenType}";
                            _logger?.LogError(error);
                            throw new InvalidOperationException(error);
                        }
                        // The saved position sits just after the opening bracket, so the first
                        // StartArray the next read sees is the first row.
                        _dataStarted = true;
                        _readerState = reader.CurrentState;
                        _bufferOffset += (int)reader.BytesConsumed;
                        _logger?.LogDebug("Successfully moved to data section");
                        return true;
                    }

                    checkpoint = reader;
                }

                // Handle end of data - update state and check for progress
                _readerState = reader.CurrentState;
                var bytesConsumed = (int)reader.BytesConsumed;
                _bufferOffset += bytesConsumed;
                // A pass that consumed nothing stopped at a token cut off by the buffer end.
                _refillRequested = bytesConsumed == 0;

                // Check if we can make progress
                var remainingBytes = _bytesInBuffer - _bufferOffset;
                if (remainingBytes == 0 && _fs.Position >= _fs.Length)
                {
                    _logger?.LogInformation("JsonRowStream.MoveToData - Buffer exhausted and EOF reached, stopping");
                    _eofReached = true;
                    break;
                }

                // If no progress and no data, avoid infinite loop
                if (bytesConsumed == 0 && remainingBytes == 0)
                {
                    _logger?.LogWarning("JsonRowStream.MoveToData - Reader cannot make progress and buffer is exhausted, stopping to avoid infinite loop");
                    _eofReached = true;
                    break;
                }
            }

            _logger?.LogWarning("JsonRowStream.MoveToData - Failed to find data section");
            return false;
        }

        private bool FillBuffer(ref Utf8JsonReader reader)
        {
            int remainingBytes = _bytesInBuffer - _bufferOffset;

            var refillRequested = _refillRequested;
            _refillRequested = false;

            // Check if there's enough data to continue processing
            if (!refillRequested && remainingBytes > MinimumBufferThreshold && reader.BytesConsumed < remainingBytes)
            {
                // Recreate the reader with the updated buffer state
                reader = new Utf8JsonReader(
                    new ReadOnlySpan<byte>(_buffer, _bufferOffset, remainingBytes),
                    isFinalBlock: false,
                    state: _readerState);
                return true;
            }

            // Check if we're at the end of the file
            if (_fs.Position >= _fs.Length)
            {
                if (remainingBytes > 0)
                {
                    // Final block with remaining data
                    reader = new Utf8JsonReader(
                        new ReadOnlySpan<byte>(_buffer, _bufferOffset, remainingBytes),
                        isFinalBlock: true,
                        state: _readerState);
                    return true;
                }
                _logger?.LogDebug("Reached end of file");
                // Returns false only when the file is fully read and no buffered bytes remain.
                // Callers treat this as the end of input.
                return false;
            }

            // Move remaining data to beginning of buffer
            if (remainingBytes > 0)
            {
                Array.Copy(_buffer, _bufferOffset, _buffer, 0, remainingBytes);
                _bytesInBuffer = remainingBytes;
            }
            else
            {
                _bytesInBuffer = 0;
            }

            // Every path below rebuilds the span from index 0, so the offset has to be reset here.
            // Otherwise the later BytesConsumed additions would be counted from a stale position.
            _bufferOffset = 0;
            int availableSpace = _bufferSize - _bytesInBuffer;
            int bytesRead;

            try
            {
                // Read new data from file
                bytesRead = _fs.Read(_buffer, _bytesInBuffer, availableSpace);
                _bytesInBuffer += bytesRead;
            }
            catch (IOException ex)
            {
                _logger?.LogError(ex, "JsonRowStream.FillBuffer - I/O error reading from file at position {Position}: {Message}", _fs.Position, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "JsonRowStream.FillBuffer - Unexpected error reading from file at position {Position}: {ErrorType} - {Message}",
                    _fs.Position, ex.GetType().Name, ex.Message);
                throw;
            }

            // Calculate available bytes after refill
            var availableBytes = _bytesInBuffer - _bufferOffset;
            _logger?.LogDebug("Buffer refilled: {BytesRead} bytes read, total in buffer: {BytesInBuffer}, available: {AvailableBytes}",
                bytesRead, _bytesInBuffer, availableBytes);

            if (_bytesInBuffer > 0)
            {
                // Recreate reader with new buffer data
                reader = new Utf8JsonReader(
                    new ReadOnlySpan<byte>(_buffer, 0, _bytesInBuffer),
                    isFinalBlock: bytesRead == 0,
                    state: _readerState);
                return true;
            }

            return false;
        }

        private void SkipUtf8Bom(FileStream fs)
        {
            // Only read if there's potential for a BOM (minimum 3 bytes needed)
            if (fs.Length >= 3)
            {
                byte[] bom = new byte[3];
                // If the first three bytes are not EF BB BF, the stream goes back to the start so
                // no content is lost.
                if (fs.Read(bom, 0, 3) < 3 || bom[0] != 0xEF || bom[1] != 0xBB || bom[2] != 0xBF)
                {
                    fs.Seek(0, SeekOrigin.Begin);
                    _logger?.LogTrace("No UTF-8 BOM found, reset to beginning");
                    return;
                }
                _logger?.LogTrace("UTF-8 BOM found and skipped");
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing twice has no effect. The file stream is closed only when Dispose is called
        /// directly, not from a finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _logger?.LogInformation("Disposing JsonRowStream. Total rows processed: {RowsCount}", _rowsCount);
                    _fs?.Dispose();
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Only the reading methods call this. GetRowEnumerator checks it through ReadNextBatch on
        /// its first MoveNext.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(JsonRowStream<TMeta, TRow>));
            }
        }
    }
}
