/*
 * Stores the photos attached to form answers, one row per question position.
 * UpdatePhotosForQuestion walks a list of photo strings, matches each against the row with the
 * same Index, QuestionId and FormDataId, and updates its answer and data or inserts a new row.
 * UpdatePhotoFromServer does the same for one server photo, matching by PhotoId when ImageId is
 * positive and by position otherwise, and only replaces the data of a found row.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelleLio.Models.Models;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPFormContentPhotosService : Data<APPFormContentPhotos>
    {
        public APPFormContentPhotosService()
        {
        }

        public static async Task<APPFormContentPhotosService> NewService()
        {
            var service = new APPFormContentPhotosService();
            await service.Init();
            return service;
        }

        public async Task UpdatePhotosForQuestion(long pFormDataId, 
                                                    long pQuestionId, long pAnswerId, List<string> pData)
        {
            try
            {
                if (Initialized)
                {
                    // The list position is the Index key: the third string in pData is matched
                    // against Index 2.
                    int index = 0;
                    foreach (var photoString in pData)
                    {
                        
                        // Get with a predicate goes through Find, which yields null when nothing
                        // matches, so null means this position has no stored photo.
                        var ret = await Get(x => x.Index == index 
                                                                && x.QuestionId == pQuestionId && pFormDataId == x.FormDataId);
                        if (ret is null)
                        {
                            var appPhoto = new APPFormContentPhotos(index,0,pFormDataId,pQuestionId,pAnswerId,photoString);   
                            await Insert(appPhoto);
                        }
                        else
                        {
                            ret.AnswerId = pAnswerId;
                            ret.Data = photoString;
                            await Update(ret);
                        }
                       
                        // Rows at positions past the end of pData are left as they are.
                        index++;
                
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
        }

        public async Task UpdatePhotoFromServer(BIFormAnswerImage pPhoto, long pQuestionId, long pIndex)
        {
            try
            {
                if (Initialized)
                {
                    APPFormContentPhotos ret = null;
                    //Something lke this happens when handling the old photo key
                    if (pPhoto.ImageId > 0)
                    {
                        // A positive ImageId points straight at the stored row; zero or less falls
                        // back to the position match below.
                        ret = await Get(x => x.PhotoId == pPhoto.ImageId);
                    }
                    else
                    {
                        ret = await Get(x => x.Index == pIndex
                                             && x.QuestionId == pQuestionId && pPhoto.FormDataId == x.FormDataId);
                    }
                    
                    if (ret is null)
                    {
                        
                        var appPhoto = new APPFormContentPhotos(pPhoto,pQuestionId,pIndex);   
                        await InsertOrReplace(appPhoto);
                    }
                    else
                    {
                        // Only Data changes here; AnswerId and the other keys of the found row
                        // stay as stored.
                        ret.Data = pPhoto.Photo;
                        await Update(ret);
                        
                    }
                    
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        
    }
}
