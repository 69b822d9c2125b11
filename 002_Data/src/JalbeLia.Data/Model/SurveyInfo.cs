/*
 * Plain data holder for one survey's identity, name, description and creation/modification dates,
 * stored as strings.
 */
namespace JalbeLia.Data.Model
{
    public class SurveyInfo
    {
        public string DateCreated { get; set; }
        public long Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string PublicId { get; set; }
        public string DateLastModified { get; set; }
    }
}
