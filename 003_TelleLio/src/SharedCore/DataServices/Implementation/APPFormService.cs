/*
 * Mirrors a user's server form data into local storage as APPForm rows, their APPFormContent
 * question rows and the AnswerId on matching photo rows. The list overload calls the per-form
 * overload for each BIForm and collects every APPForm it saved. It then deletes the user's stored
 * forms that Except does not match against that collection. The per-form overload writes each form
 * data item, then its questions, then removes questions no longer sent for that item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelleLio.Models.Models;
using SharedCore.Domain;

namespace SharedCore.DataServices.Implementation
{
    public class APPFormService : Data<APPForm>
    {
        public APPFormService() : base() { }

        /// <summary>
        /// Builds the service and awaits Init before returning it; every data service created in
        /// these files is obtained through such a NewService factory.
        /// </summary>
        public static async Task<APPFormService> NewService()
        {
            var service = new APPFormService();
            await service.Init();

            return service;
        }

        /// <summary>
        /// Deletion is scoped to pUserId, so other users' forms stay. Any exception, including one
        /// from the deletion, is logged through AccountHandler.LogError and not rethrown.
        /// </summary>
        public async Task UpdateUserForms(List<BIForm> pForms, long pUserId)
        {
            try
            {
                var added = new List<APPForm>();

                foreach (var item in pForms)
                {
                    // Uses the default pSetLocalUpdateDate of false, so LastLocalUpdate is not
                    // stamped during a bulk sync.
                    added.AddRange(await UpdateUserForms(item, pUserId));

                }

                var list = (await this.Get(x => x.UserId == pUserId, x => x.UserId)).Except(added).ToList();

                await DeleteAll(list);
            }
            catch (System.Exception e)
            {
                AccountHandler.LogError(e);
            }
        }

        /// <summary>
        /// Returns the APPForm rows it saved, one per entry in pForm.FormData. If the service is
        /// not initialized, nothing is written and the list is empty. An exception stops the loop
        /// and prints the stack trace. The rows saved up to that point are still returned, and
        /// those are all the list overload then keeps from deletion.
        /// </summary>
        public async Task<List<APPForm>> UpdateUserForms(BIForm pForm, long pUserId, bool pSetLocalUpdateDate = false)
        {
            var added = new List<APPForm>();

            try
            {
                var csvc = await APPFormContentService.NewService();
                var psvc = await APPFormContentPhotosService.NewService();

                if (this.Initialized)
                {
                    foreach (var item in pForm.FormData)
                    {
                        var formDataItem = new Domain.APPForm(pForm, item);
                        if(pSetLocalUpdateDate)
                        {
                            // Stamps local wall-clock time, not UTC, and only when the caller asks
                            // for it.
                            formDataItem.LastLocalUpdate = System.DateTime.Now;
                        }

                        await InsertOrReplace(formDataItem);
                        added.Add(formDataItem);

                        var addedQuestions = new List<APPFormContent>();
                        if (this.Initialized)
                        {
                            foreach (var question in item.Content)
                            {
                                // Looks up the stored question row for this form data item, so
                                // that an answer already posted locally can be carried into the
                                // replacement row.
                                var existing = await csvc.Get(x => x.FormDataId == item.Id && x.QuestionId == question.QuestionId);

                                var questionItem = new APPFormContent(item, question);
                                // Copies PostedAnswer from the stored row. Without this, the
                                // InsertOrReplace below would keep only what the APPFormContent
                                // constructor put there.
                                if (existing != null)
                                {
                                    questionItem.PostedAnswer = existing.PostedAnswer;
                                }

                                await csvc.InsertOrReplace(questionItem);
                                addedQuestions.Add(questionItem);

                                //if this formdatacontent has an answerid, associate it with the image record, if found
                                if (question.AnswerId > 0)
                                {
                                    // Photos are matched by this form data item and question, so
                                    // another form's photos for the same question keep their ids.
                                    var foundImages = await psvc.Get<long>(x => x.FormDataId == item.Id && x.QuestionId == questionItem.QuestionId, x => x.Index);
                                    // A null result leaves photos untouched. Otherwise each photo
                                    // found gets the server's AnswerId and is updated in place.
                                    if (foundImages != null)
                                    {
                                        foreach (var img in foundImages)
                                        {
                                            img.AnswerId = question.AnswerId;
                                            await psvc.Update(img);
                                        }

                                    }
                                }
                            }
                        }

                        //cleanup
                        if (item.Content.Count > 0)
                        {
                            // Runs only when the server sent at least one question, so an item
                            // with empty Content keeps its stored questions. Otherwise, stored
                            // questions for this item that Except does not match against
                            // addedQuestions are deleted.
                            var list = (await csvc.Get(x => x.FormDataId == item.Id, x => x.Sequence)).Except(addedQuestions).ToList();
                            await csvc.DeleteAll(list);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.StackTrace);
            }

            return added;
        }
    }
}
