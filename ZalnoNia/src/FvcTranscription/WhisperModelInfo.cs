using System;
using System.IO;

namespace FvcTranscription
{
    /// <summary>
    /// Inspects a whisper.cpp model file to determine whether it is an English-only
    /// (".en") model or a multilingual model.
    ///
    /// The file header is read first: a legacy ggml file reports its vocabulary size,
    /// which tells the two families apart. When the header gives no answer, the
    /// filename is checked for the ".en" / "-en" suffix.
    ///
    /// The header check is cheap - it reads at most 8 bytes.
    /// </summary>
    public static class WhisperModelInfo
    {
        /// <summary>
        /// Classification of a whisper.cpp model.
        /// </summary>
        public enum ModelKind
        {
            /// <summary>File missing, unreadable, or not recognised.</summary>
            Unknown,
            /// <summary>English-only checkpoints (filename ends in ".en" / "-en" or a ggml vocab below the multilingual floor).</summary>
            EnglishOnly,
            /// <summary>Multilingual checkpoints (ggml vocab of at least 51865).</summary>
            Multilingual,
        }

        private const uint GgmlMagic = 0x67676d6c; // 'ggml'
        private const uint GgufMagic = 0x46554747; // 'GGUF' - whisper.cpp newer binary format
                                                    // Vocab sizes from 51865 up (the multilingual
                                                    // floor) count as multilingual; English-only
                                                    // models have a smaller vocab.
        private const int MultilingualVocabThreshold = 51865;

        /// <summary>
        /// Determine the model family from the file header, falling back to the
        /// filename when the header does not tell the family.
        /// </summary>
        public static ModelKind GetModelKind(string? modelPath)
        {
            // The header is checked first because a ggml vocabulary size is more reliable than the
            // name; the filename is only a fallback for GGUF files and other cases the header
            // cannot decide.
            var kind = ReadKindFromHeader(modelPath);
            if (kind != ModelKind.Unknown) return kind;
            return GetModelKindFromFilename(modelPath);
        }

        /// <summary>
        /// True when the model is a multilingual checkpoint.
        /// </summary>
        public static bool IsMultilingual(string? modelPath)
        {
            return GetModelKind(modelPath) == ModelKind.Multilingual;
        }

        /// <summary>
        /// True when the model is one of the English-only checkpoints.
        /// </summary>
        public static bool IsEnglishOnly(string? modelPath)
        {
            return GetModelKind(modelPath) == ModelKind.EnglishOnly;
        }

        /// <summary>
        /// Fast classification from the filename: models with the .en / -en suffix are
        /// English-only, all other names are unknown. Does not open the file.
        /// </summary>
        public static ModelKind GetModelKindFromFilename(string? modelPath)
        {
            // A null or empty path, or one with no file name part, is reported as Unknown and
            // never as English-only.
            if (string.IsNullOrEmpty(modelPath)) return ModelKind.Unknown;
            // The extension is stripped first, so "ggml-base.en.bin" becomes "ggml-base.en", which
            // matches ".en".
            var name = Path.GetFileNameWithoutExtension(modelPath);
            if (string.IsNullOrEmpty(name)) return ModelKind.Unknown;
            if (name.EndsWith(".en", StringComparison.OrdinalIgnoreCase) ||
                name.EndsWith("-en", StringComparison.OrdinalIgnoreCase))
                return ModelKind.EnglishOnly;
            return ModelKind.Unknown;
        }

        /// <summary>
        /// Read the magic and the vocabulary size of a whisper.cpp model and classify it.
        ///
        /// Legacy ggml files (magic 'ggml') are classified by their vocabulary size.
        /// gguf files (magic 'GGUF') and anything else are reported as unknown.
        /// </summary>
        private static ModelKind ReadKindFromHeader(string? modelPath)
        {
            try
            {
                // Checking for existence first avoids throwing in the common case where the file
                // is missing; the catch below still handles races and access errors.
                if (string.IsNullOrEmpty(modelPath) || !File.Exists(modelPath)) return ModelKind.Unknown;
                // FileShare.ReadWrite lets the header be read while another process has the model
                // open for writing.
                using var fs = new FileStream(modelPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var reader = new BinaryReader(fs);
                // Eight bytes is the minimum size for the magic plus the vocabulary count, so both
                // reads below cannot run past the end of the file.
                if (fs.Length < 8) return ModelKind.Unknown;
                // BinaryReader reads little-endian, so GgmlMagic is compared as the uint value
                // read from the first four bytes.
                uint magic = reader.ReadUInt32();

                if (magic == GgufMagic)
                {
                    // The gguf header does not carry the vocab size up front; leave it to the filename.
                    return ModelKind.Unknown;
                }

                if (magic != GgmlMagic) return ModelKind.Unknown;

                int nVocab = reader.ReadInt32();
                // A zero or negative count means the header is damaged, so the decision is left to
                // the filename instead of being guessed.
                if (nVocab <= 0) return ModelKind.Unknown;

                // With the threshold at 51865, a vocabulary of 51864 is English-only and one of
                // 51865 or more is multilingual.
                return nVocab >= MultilingualVocabThreshold ? ModelKind.Multilingual : ModelKind.EnglishOnly;
            }
            catch
            {
                // Any I/O or access error is treated as "header gave no answer", so GetModelKind
                // falls through to the filename check.
                return ModelKind.Unknown;
            }
        }
    }
}
