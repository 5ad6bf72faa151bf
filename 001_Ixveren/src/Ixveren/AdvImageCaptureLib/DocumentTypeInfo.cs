namespace Ixveren.AdvImageCaptureLib
{
    /// <summary>
    /// Information for a document type
    /// </summary>
    public class DocumentTypeInfo
    {
        /// <summary>
        /// Name for document type
        /// </summary>
        string name = string.Empty ;

        /// <summary>
        /// Regular Expression for document type suggested by DMS.
        /// </summary>
        string validationRegex = string.Empty;
        
        /// <summary>
        /// Message to be displayed if scanned document does not match the regular expression
        /// </summary>
        string validationMessage = string.Empty;


        /// <summary>
        /// Default Constructor
        /// </summary>
        public DocumentTypeInfo() { }

        /// <summary>
        /// parameterized Constructor
        /// </summary>
        public DocumentTypeInfo(string _name) => Name = _name;

        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        public DocumentTypeInfo(string _name,string _validationRegex,string _validationMessage): this(_name) 
        {
            // Name has already been set by the chained constructor before these two run; null
            // arguments are stored as given and replace the empty defaults.
            ValidationRegex = _validationRegex;
            ValidationMessage = _validationMessage;
        }

        /// <summary>
        /// Name of the document 
        /// </summary>
        public string Name 
        {
            set { name = value; }
            // ToString returns this value, so it is the text a list or combo box shows for the
            // entry.
            get { return name;}
        }

        /// <summary>
        /// Regular Expression for document type suggested by DMS.
        /// </summary>
        public string ValidationRegex 
        {
            // Stored unchanged; the pattern is not compiled or checked when it is set.
            set { validationRegex = value; }
            get { return validationRegex;}
        }
        
        /// <summary>
        /// Message to be displayed if scanned image does not match the regular expression
        /// </summary>
        public string ValidationMessage
        {
            set { validationMessage = value; }
            get { return validationMessage;}
        }

        /// <summary>
        /// Returns the name of the document
        /// </summary>
        public override string ToString() => Name;
    }
}
