using System.IO;

namespace STUCommonLib
{
    /// <summary>
    /// One part of a multipart/form-data upload.
    /// </summary>
    public class FormItemModel
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string FileName { get; set; }
        public Stream FileContent { get; set; }
    }
}
