/*
 * Maintains a static list of DbSurveyInfo entries shared by all callers, plus a second reference
 * that search and reset use as the unfiltered source. CreateDbSurveyInfoList rebuilds the list
 * from fetched SurveyInfo models. CompareWithDbAndUpdateSurveysInfoList then merges stored records
 * by status and appends surveys kept only in the database. Filtering and reversing run as tasks
 * that replace or mutate the same static list. DeleteCurrentSurvey removes stored data for the
 * entry at IndexResources.SurveyIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalbeLia.Data.API;
using JalbeLia.Data.Classes;
using JalbeLia.Data.DB;
using JalbeLia.Data.DB.DBModel;

namespace JalbeLia.Data.Model
{
    public static class SurveysInfo
    {
        public static List<DbSurveyInfo> SurveysInfoList = new();

        //Keep a copy of SurveysInfoList for searching
        private static List<DbSurveyInfo> _mOrginalSurveysInfoList = new();
        public static void CreateDbSurveyInfoList(List<Model.SurveyInfo> surveyInfo)
        {
            // A fresh list is created so the previous list, which the search copy may still
            // reference, is not altered.
            SurveysInfoList = new();

            if (surveyInfo != null)
            {
                for (var i = 0; i < surveyInfo.Count; i++)
                {
                    SurveysInfoList.Add(new DbSurveyInfo(surveyInfo[i]));
                }
            }
            // This is the same reference for a moment. SortSurveysList then builds a new list, so
            // afterwards the search copy keeps insertion order while SurveysInfoList holds the
            // sorted copy.
            _mOrginalSurveysInfoList = SurveysInfoList; //Keep the original to be used in search
            SortSurveysList();

            // The cached survey in Publications is cleared every time the list is rebuilt.
            Publications.DbSurveyInstance = null;
        }

        /// <summary>
        /// Sort the surveys list by survey name
        /// </summary>
        public static void SortSurveysList()
        {
            try
            {
                // Names are compared ordinally, ignoring case, and OrderBy keeps equal names in
                // their existing order. If an exception occurs, the list is left as it was.
                SurveysInfoList = SurveysInfoList.OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase).ToList();
            }
            catch
            {
            }
        }

        public static bool IsSurveysListValid()
        {
            foreach (var sur in SurveysInfoList)
            {
                // Any negative Id fails, but 0 passes. An empty list counts as valid.
                if (string.IsNullOrEmpty(sur.DateCreated) || sur.Id <= -1 || string.IsNullOrEmpty(sur.Name) || string.IsNullOrEmpty(sur.PublicId) || string.IsNullOrEmpty(sur.DateLastModified)) /*Description can be empty or null*/
                {
                    return false;
                }
            }
            return true;
        }

        public static void CompareWithDbAndUpdateSurveysInfoList()
        {
            // The result is null when the stored data is not a DbSurveyInfo list, which returns
            // early like an empty result.
            var dbList = DbFunctions.GetAll(DbFunctions.DbTypes.SurveyInfo, null, false) as List<DbSurveyInfo>;
            if (dbList == null || dbList.Count == 0)
            {
                return;
            }

            // j tracks the shrinking count. After a match, RemoveAt shifts the next record into
            // slot i, and i-- makes the loop re-check that slot. For example, with three records
            // and a match at i=0, j becomes 2 and i goes to -1, then back to 0.
            for (int j = dbList.Count, i = 0; i < j; i++)
            {
                for (var index = 0; index < SurveysInfoList.Count; index++)
                {
                    // Stored keys are the user's PublicId followed by the survey's PublicId. For
                    // example, "U1" and "S9" give "U1S9".
                    if (dbList[i].ToBeKey == User.GetUserInstance().PublicId + SurveysInfoList[index].PublicId)
                    {
                        // A record marked OnlyLocal that appears in the fetched list again is
                        // switched to Downloaded and saved. Otherwise the fetched entry takes over
                        // the stored status.
                        if (dbList[i].Status == (int)JalbeLiaResources.SurveyInfoStatus.OnlyLocal)
                        {
                            SurveysInfoList[index].Status = (int)JalbeLiaResources.SurveyInfoStatus.Downloaded; //Live
                            DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.SurveyInfo, SurveysInfoList[index]);
                        }
                        else
                        {
                            SurveysInfoList[index].Status = dbList[i].Status;
                        }

                        dbList.RemoveAt(i);
                        j--;
                        i--;
                        break;
                    }
                }
            }

            //If any db/SurveyInfo remains in the list then update their status to delete
            foreach (var surveyInfo in dbList)
            {
                if (surveyInfo.Status != (int)JalbeLiaResources.SurveyInfoStatus.OnlyLocal)
                {
                    surveyInfo.Status = (int)JalbeLiaResources.SurveyInfoStatus.OnlyLocal; //Delete survey
                    DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.SurveyInfo, surveyInfo);
                }
            }

            // These local-only records are appended so they stay in the list, then everything is
            // sorted together.
            SurveysInfoList.AddRange(dbList);
            //Sort surveys info list
            SortSurveysList();
            // Now both fields reference the same list, so an in-place change such as
            // ReverseSurveysList affects the search copy as well.
            _mOrginalSurveysInfoList = SurveysInfoList; //Keep the surveys only on the device in search too
        }

        /// <summary>
        /// Deletion runs in order: each publication's respondents, then the publication, then the
        /// survey, then its info record. The first failure returns its message, and deletions
        /// already done stay done. Entries with status NotDownloaded are not touched, and the
        /// method returns the Failed name instead.
        /// </summary>
        public static string DeleteCurrentSurvey()
        {
            Publications.ResetPublicationsList();
            if (SurveysInfoList[IndexResources.SurveyIndex].Status != (int)JalbeLiaResources.SurveyInfoStatus.NotDownloaded)
            {
                if (Publications.PublicationsList?.Count > 0) //null or empty
                {
                    for (int o = 0; o < Publications.PublicationsList.Count; o++)
                    {
                        // A null or non-list result skips respondent deletion for this
                        // publication.
                        if(DbFunctions.GetAll(DbFunctions.DbTypes.Respondent, Publications.PublicationsList[o].Id, true) is List<DbRespondent> respondents)
                        {
                            if(respondents?.Count>0)
                            {
                                for (int p = 0; p < respondents.Count; p++)
                                {
                                    string delRes = DbFunctions.Delete(DbFunctions.DbTypes.Respondent, respondents[p]);
                                    if (!delRes.Equals(DbFunctions.DbResultTypes.DeleteSuccessful.ToString()))
                                    {
                                        return "Delete survey Answer error =  " + delRes;
                                    }
                                }
                            }
                           
                        }
                        
                        // Publications whose Status is true are kept; only those with false are
                        // deleted.
                        if (!Publications.PublicationsList[o].Status)
                        {
                            string delPublResult = DbFunctions.Delete(DbFunctions.DbTypes.Publication, Publications.PublicationsList[o]);
                            if(!delPublResult.Equals(DbFunctions.DbResultTypes.DeleteSuccessful.ToString()))
                            {
                                return "Delete survey Publication error = " + delPublResult;
                            }
                        }
                        
                    }
                }
                
                // The stored survey is looked up by the entry's ToBeKey and wrapped in a new
                // DbSurvey before deletion.
                string delSur = DbFunctions.Delete(DbFunctions.DbTypes.Survey, new DbSurvey((DbFunctions.Get(DbFunctions.DbTypes.Survey, SurveysInfoList[IndexResources.SurveyIndex].ToBeKey) as DbSurvey), true));
                if (!delSur.Equals(DbFunctions.DbResultTypes.DeleteSuccessful.ToString()))
                {
                    return "Delete Survey error = " + delSur;
                }

                string delSurInfo = DbFunctions.Delete(DbFunctions.DbTypes.SurveyInfo, SurveysInfoList[IndexResources.SurveyIndex]);
                if (!delSurInfo.Equals(DbFunctions.DbResultTypes.DeleteSuccessful.ToString()))
                {
                    return "Delete SurveyInfo error = "+ delSurInfo;
                }

                //No error occured return ok
                return DbFunctions.DbResultTypes.Ok.ToString();
            }

            //Cant delete the survey because it is set to be deleted and need to be syncornized
            return ApiFunctions.ApiResultsType.Failed.ToString();
        }
        
        public static Task ReverseSurveysList()
        {
            // Reverse works in place on whichever list SurveysInfoList currently references.
            return Task.Factory.StartNew(() => 
            {
                SurveysInfoList.Reverse();
            });
           
        }

        public static Task FilterSurveysInfoList(string searchText)
        {
            return Task.Factory.StartNew(() =>
            {
                if (!string.IsNullOrEmpty(searchText))
                {
                    if (_mOrginalSurveysInfoList?.Count > 0)
                    {
                        // Each search starts from the unfiltered copy, so successive searches do
                        // not narrow each other. Matching is a case-insensitive substring test:
                        // "sur" matches "My Survey", and null names are skipped. If the copy is
                        // null or empty, the list is left unchanged.
                        SurveysInfoList = _mOrginalSurveysInfoList.Where(surveyInfo =>
                            surveyInfo.Name != null &&
                            surveyInfo.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase)).ToList();

                        SortSurveysList();
                    }
                }
                else
                {
                    // A null or empty search restores the unfiltered list and re-sorts it.
                    ResetSurveysInfoList();
                    SortSurveysList();
                }
            });

        }

        /// <summary>
        /// Only the reference is assigned, so later in-place changes show up in both fields.
        /// </summary>
        public static void ResetSurveysInfoList()
        {
            SurveysInfoList = _mOrginalSurveysInfoList;
        }


    }
}
