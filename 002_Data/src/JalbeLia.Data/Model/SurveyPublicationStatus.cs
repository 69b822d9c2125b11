/*
 * Two flags reporting whether a survey and its publication exist.
 */
namespace JalbeLia.Data.Model
{
    public class SurveyPublicationStatus
    {
        public bool SurveyExist { get; set; }
        public bool PublicationExist { get; set; }
    }
}
