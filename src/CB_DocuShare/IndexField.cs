namespace CB_DocuShare.DocuShare
{
    // A property of a DocuShare object type; Type is "string", "date"...
    public class IndexField
    {
        public string Id { get; set; }
        public string Type { get; set; }
    }
}
