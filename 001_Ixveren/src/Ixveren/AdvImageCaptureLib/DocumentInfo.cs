using System.Collections.Generic;
using System.Drawing;

namespace Ixveren.AdvImageCaptureLib
{
    /// <summary>
    /// Occurs when a captured page (its image file, named by fileName) was deleted.
    /// </summary>
    public delegate void CapturedDocumentDeletedEventHandler(string fileName);

    /// <summary>
    /// A captured document: its type, its ID and the images of its pages.
    /// </summary>
    public class DocumentInfo
    {
        /// <summary>
        /// The characters a type name or ID cannot keep in an image file name ('~' separates the
        /// parts of the name, the others are not allowed in file names), with the look-alike
        /// characters that stand for them there.
        /// </summary>
        public static readonly Dictionary<char, char> FileNameReplaceChars = new Dictionary<char, char>
        {
            { '~', '\uFF5E' }, { '\\', '\uFF3C' }, { '/', '\uFF0F' }, { ':', '\uFF1A' }, { '*', '\uFF0A' },
            { '?', '\uFF1F' }, { '"', '\uFF02' }, { '<', '\uFF1C' }, { '>', '\uFF1E' }, { '|', '\uFF5C' },
        };

        public DocumentInfo(string documentType, string idValue)
        {
            DocumentType = documentType;
            IdValue = idValue;
            Images = new List<Image>();
        }

        public string DocumentType { get; private set; }

        public string IdValue { get; private set; }

        /// <summary>
        /// The pages, in the order of their image files.
        /// </summary>
        public List<Image> Images { get; private set; }

        /// <summary>
        /// The image file name of a page: type~id~page.jpg, e.g. "PAN Card~ABCDE1234F~2.jpg".
        /// </summary>
        public static string GetImageFileName(string documentType, string idValue, int pageNo)
        {
            foreach (var pair in FileNameReplaceChars)
            {
                documentType = documentType.Replace(pair.Key, pair.Value);
                idValue = idValue.Replace(pair.Key, pair.Value);
            }
            return documentType + "~" + idValue + "~" + pageNo + ".jpg";
        }
    }
}
