/*
 * Wraps remote operations for packages, classes, version checks, appointment add-ons, the lobby,
 * customer forms, vehicle status and account recovery as async methods on the shared web handler.
 * Most methods build a request model with credentials from a LocalAuth and the device language,
 * while the recovery methods send the caller's request as given. The model is wrapped as the
 * JsonData property of an anonymous object and serialized with the shared date settings field. The
 * JSON then goes to mWebService.MakeRequest under an operation name equal to the method's own
 * name, and the returned string is deserialized into the method's return type. If deserialization
 * throws, the error is logged and the freshly constructed empty return object is returned instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;
using Newtonsoft.Json;
using SharedCore.Helper;
using SharedCore.Helpers;

namespace SharedCore.WebServices {
    public partial class WebHandler {
        /// <summary>
        /// Requests a company's packages without a LocalAuth, using the MakeRequest overload that
        /// takes only the operation name and the JSON. The body carries just the company id and the
        /// device language.
        /// </summary>
        public async Task<BIPackageReturn> GetPackagesUA( long pCompanyId ) {
            // Starts as an empty return object so that a deserialization exception still leaves
            // the caller with an instance to inspect.
            BIPackageReturn ret = new BIPackageReturn();
            // Produces {"JsonData": {...}}, so the request model sits under a JsonData key and not
            // at the top level of the body.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new GetPackagesRequest() {
                    CompanyId = pCompanyId, Lang = LanguageHelper.GetDeviceLanguage()
                }
            }, mMicrosoftDateFormatSettings );
            // Only the deserialization below is inside the try, so anything MakeRequest throws
            // propagates to the caller instead of being logged here.
            string jsonRet = await mWebService.MakeRequest<BIPackageReturn>( "GetPackagesUA", jsonData );
            try {
                // If the body is the JSON literal null, Newtonsoft returns null and ret becomes
                // null rather than the empty default. A malformed body throws and lands in the
                // catch.
                ret = JsonConvert.DeserializeObject<BIPackageReturn>( jsonRet );
            } catch ( Exception ex ) {
                // The exception is logged and swallowed, so the caller gets the empty object built
                // above and cannot tell a failed parse from an empty reply.
                MasterLogger.LogMsg( "GetPackagesUA Failed", ex );
            }
            return ret;
        }

        /// <summary>
        /// Fetches one package by id with the same unauthenticated shape as GetPackagesUA; only
        /// CompanyId is swapped for PackageId.
        /// </summary>
        public async Task<BIPackageReturn> GetPackageUA( long pPackageId ) {
            BIPackageReturn ret = new BIPackageReturn();
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new GetPackageRequest() {
                    PackageId = pPackageId, Lang = LanguageHelper.GetDeviceLanguage()
                }
            }, mMicrosoftDateFormatSettings );
            string jsonRet = await mWebService.MakeRequest<BIPackageReturn>( "GetPackageUA", jsonData );
            try {
                ret = JsonConvert.DeserializeObject<BIPackageReturn>( jsonRet );
            } catch ( Exception ex ) {
                MasterLogger.LogMsg( "GetPackageUA Failed", ex );
            }
            return ret;
        }

        /// <summary>
        /// Lists a company's classes, mirroring GetPackagesUA with a class request model and a
        /// BIClassReturn result.
        /// </summary>
        public async Task<BIClassReturn> GetClassesUA( long pCompanyId ) {
            BIClassReturn ret = new BIClassReturn();
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new GetClassesRequest() {
                    CompanyId = pCompanyId, Lang = LanguageHelper.GetDeviceLanguage()
                }
            }, mMicrosoftDateFormatSettings );
            string jsonRet = await mWebService.MakeRequest<BIClassReturn>( "GetClassesUA", jsonData );
            try {
                ret = JsonConvert.DeserializeObject<BIClassReturn>( jsonRet );
            } catch ( Exception ex ) {
                MasterLogger.LogMsg( "GetClassesUA Failed", ex );
            }
            return ret;
        }

        /// <summary>
        /// Fetches one class by id. It is the single-item counterpart to GetClassesUA and parses
        /// into the same BIClassReturn type.
        /// </summary>
        public async Task<BIClassReturn> GetClassUA( long pClassId ) {
            BIClassReturn ret = new BIClassReturn();
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new GetClassRequest() {
                    ClassId = pClassId, Lang = LanguageHelper.GetDeviceLanguage()
                }
            }, mMicrosoftDateFormatSettings );
            string jsonRet = await mWebService.MakeRequest<BIClassReturn>( "GetClassUA", jsonData );
            try {
                ret = JsonConvert.DeserializeObject<BIClassReturn>( jsonRet );
            } catch ( Exception ex ) {
                MasterLogger.LogMsg( "GetClassUA Failed", ex );
            }
            return ret;
        }

        //post check version - bg sync
        public async Task<BICheckVersionReturn> CheckVersion( long pCompanyId, SharedCore.AuthServices.LocalAuth pAuth,
            bool pDoCallReturnHandler = true ) {
            BICheckVersionReturn ret = new BICheckVersionReturn();
            // The body holds only the company id and the language. Credentials reach MakeRequest
            // through pAuth, not through the JSON.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new CheckVersionRequest() {
                    CompanyId = pCompanyId, Lang = LanguageHelper.GetDeviceLanguage()
                }
            }, mMicrosoftDateFormatSettings );
            // Both pAuth and pDoCallReturnHandler are forwarded. Callers that omit the flag pass
            // true.
            string jsonRet =
                await mWebService.MakeRequest<BICheckVersionReturn>( "CheckVersion", jsonData, pAuth,
                    pDoCallReturnHandler );
            try {
                ret = JsonConvert.DeserializeObject<BICheckVersionReturn>( jsonRet );
            } catch ( Exception ex ) {
                MasterLogger.LogMsg( "CheckVersion Failed", ex );
            }
            return ret;
        }

        //post get add ons - after auth
        public async Task<BIAddOnReturn> GetAddOnsForCompany( SharedCore.AuthServices.LocalAuth pAuth ) {
            BIAddOnReturn ret = new BIAddOnReturn();
            // Copies the company id, app id, user name and password from pAuth into the body, so
            // pAuth's fields must already be set before this call.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new GetAddOnsRequest() {
                    CompanyId = pAuth.CompanyId,
                    AppId = pAuth.AppId,
                    UserName = pAuth.UserName,
                    Password = pAuth.Password,
                    Lang = LanguageHelper.GetDeviceLanguage()
                }
            }, mMicrosoftDateFormatSettings );
            // pAuth is also passed to MakeRequest, so the credentials travel both in the body and
            // through the auth argument.
            string jsonRet =
                await mWebService.MakeRequest<BIAddOnReturn>( "GetAddOnsForCompany", jsonData, pAuth );
            try {
                ret = JsonConvert.DeserializeObject<BIAddOnReturn>( jsonRet );
            } catch ( Exception ex ) {
                MasterLogger.LogMsg( "GetAddOnsForCompany Failed", ex );
            }
            return ret;
        }

        //post appending add ons to appointments - scheduling and checkin
        public async Task<BIAppointmentReturn> AppendAddOnToAppointment( SharedCore.AuthServices.LocalAuth pAuth,
            long pApptId, List<BIAddOn> pAddOns ) {
            BIAppointmentReturn ret = new BIAppointmentReturn();
            // A null pAddOns makes Select throw while the request is being built, before any
            // network call is made.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new AddAddOnsRequest() {
                    CompanyId = pAuth.CompanyId,
                    AppId = pAuth.AppId,
                    UserName = pAuth.UserName,
                    Password = pAuth.Password,
                    Lang = LanguageHelper.GetDeviceLanguage(),
                    AddOns = pAddOns.Select( x => {
                        // Clears Photo on each add-on so that no photo data is serialized. ToList
                        // runs this lambda immediately while the request object is built, not
                        // lazily at serialization.
                        x.Photo = null;
                        return x;
                    } ).ToList(),
                    AppointmentId = pApptId
                }
            }, mMicrosoftDateFormatSettings );
            // The appointment id and the stripped add-on list are sent under
            // AppendAddOnToAppointment, and the reply is parsed as BIAppointmentReturn.
            string jsonRet =
                await mWebService.MakeRequest<BIAppointmentReturn>( "AppendAddOnToAppointment", jsonData, pAuth );
            try {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>( jsonRet );
            } catch ( Exception ex ) {
                MasterLogger.LogMsg( "AppendAddOnToAppointment Failed", ex );
            }
            return ret;
        }

        //in scheduling and checkin - so user can remove add ons from the add on selection screen
        public async Task<BIAppointmentReturn> RemoveAddOnFromAppointment( SharedCore.AuthServices.LocalAuth pAuth,
            long pApptId, List<BIAddOn> pAddOns ) {
            BIAppointmentReturn ret = new BIAppointmentReturn();
            // The body is identical to AppendAddOnToAppointment's AddAddOnsRequest. Only the
            // operation name passed to MakeRequest differs, so the request model alone does not
            // tell adding from removing.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new AddAddOnsRequest() {
                    CompanyId = pAuth.CompanyId,
                    AppId = pAuth.AppId,
                    UserName = pAuth.UserName,
                    Password = pAuth.Password,
                    Lang = LanguageHelper.GetDeviceLanguage(),
                    AddOns = pAddOns.Select( x => {
                        // Photo is cleared on each add-on here as well, keeping photo data out of
                        // the removal payload.
                        x.Photo = null;
                        return x;
                    } ).ToList(),
                    AppointmentId = pApptId
                }
            }, mMicrosoftDateFormatSettings );
            string jsonRet =
                await mWebService.MakeRequest<BIAppointmentReturn>( "RemoveAddOnFromAppointment", jsonData, pAuth );
            try {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>( jsonRet );
            } catch ( Exception ex ) {
                MasterLogger.LogMsg( "RemoveAddOnFromAppointment Failed", ex );
            }
            return ret;
        }

        //both removes and adds add ons to appointment
        public async Task<BIAppointmentReturn> ChangeAppointmentAddOns( SharedCore.AuthServices.LocalAuth pAuth,
            long pApptId, List<BIAddOn> pAddOns ) {
            BIAppointmentReturn ret = new BIAppointmentReturn();
            // The payload is the same as in the append and remove calls. The whole pAddOns list is
            // sent and only the operation name changes.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new AddAddOnsRequest() {
                    CompanyId = pAuth.CompanyId,
                    AppId = pAuth.AppId,
                    UserName = pAuth.UserName,
                    Password = pAuth.Password,
                    Lang = LanguageHelper.GetDeviceLanguage(),
                    AddOns = pAddOns.Select( x => {
                        // Photo is stripped a third time, so all three add-on calls send the same
                        // slimmed list shape.
                        x.Photo = null;
                        return x;
                    } ).ToList(),
                    AppointmentId = pApptId
                }
            }, mMicrosoftDateFormatSettings );
            string jsonRet =
                await mWebService.MakeRequest<BIAppointmentReturn>( "ChangeAppointmentAddOns", jsonData, pAuth );
            try {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>( jsonRet );
            } catch ( Exception ex ) {
                MasterLogger.LogMsg( "ChangeAppointmentAddOns Failed", ex );
            }
            return ret;
        }

        //lobby count
        public async Task<BILobbyReturn> GetLobbyCount( SharedCore.AuthServices.LocalAuth pAuth ) {
            BILobbyReturn ret = new BILobbyReturn();
            // The body carries credentials and language but no lobby-specific filter, so the
            // company in it decides what is counted.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new GetLobbyRequest() {
                    CompanyId = pAuth.CompanyId,
                    AppId = pAuth.CompanyId,
                    UserName = pAuth.UserName,
                    Password = pAuth.Password,
                    Lang = LanguageHelper.GetDeviceLanguage()
                }
            }, mMicrosoftDateFormatSettings );
            string jsonRet =
                await mWebService.MakeRequest<BILobbyReturn>( "GetLobbyCount", jsonData, pAuth );
            try {
                ret = JsonConvert.DeserializeObject<BILobbyReturn>( jsonRet );
            } catch ( Exception ex ) {
                // From this method on, failures are written to the console instead of
                // MasterLogger, and the empty default is still returned.
                Console.WriteLine( ex );
            }
            return ret;
        }

        //what's in the lobby right now?
        public async Task<BILobbyReturn> GetLobby( SharedCore.AuthServices.LocalAuth pAuth ) {
            BILobbyReturn ret = new BILobbyReturn();
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new GetLobbyRequest() {
                    CompanyId = pAuth.CompanyId,
                    AppId = pAuth.CompanyId,
                    UserName = pAuth.UserName,
                    Password = pAuth.Password,
                    Lang = LanguageHelper.GetDeviceLanguage()
                }
            }, mMicrosoftDateFormatSettings );
            // Sends the same GetLobbyRequest body as GetLobbyCount. The two differ only in
            // operation name, and both parse the reply as BILobbyReturn.
            string jsonRet = await mWebService.MakeRequest<BILobbyReturn>( "GetLobby", jsonData, pAuth );
            try {
                ret = JsonConvert.DeserializeObject<BILobbyReturn>( jsonRet );
            } catch ( Exception ex ) {
                Console.WriteLine( ex );
            }
            return ret;
        }

        //check into lobby 
        public async Task<BIAppointmentReturn> UpdateCustomerCheckedIn( SharedCore.AuthServices.LocalAuth pAuth,
            long pAppointmentId ) {
            BIAppointmentReturn ret = new BIAppointmentReturn();
            // Reuses UpdateAppointmentSubStatusRequest but sets only credentials, language and the
            // appointment id. Other fields such as Source stay at the model's defaults, and the
            // request goes to its own UpdateCustomerCheckedIn operation.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new UpdateAppointmentSubStatusRequest() {
                    CompanyId = pAuth.CompanyId,
                    AppId = pAuth.CompanyId,
                    UserName = pAuth.UserName,
                    Password = pAuth.Password,
                    Lang = LanguageHelper.GetDeviceLanguage(),
                    AppointmentId = pAppointmentId
                }
            }, mMicrosoftDateFormatSettings );
            string jsonRet =
                await mWebService.MakeRequest<BIAppointmentReturn>( "UpdateCustomerCheckedIn", jsonData, pAuth );
            try {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>( jsonRet );
            } catch ( Exception ex ) {
                Console.WriteLine( ex );
            }
            return ret;
        }

        //update the appointment's sub status
        public async Task<BIAppointmentReturn> UpdateAppointmentSubStatus( SharedCore.AuthServices.LocalAuth pAuth,
            UpdateAppointmentSubStatusRequest pRequest ) {
            BIAppointmentReturn ret = new BIAppointmentReturn();
            // Overwrites the credential and language fields on pRequest from pAuth and the device,
            // so whatever the caller put there is replaced in what is sent. Any other fields pass
            // through as given.
            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.CompanyId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();
            // Source is stamped as App on every call, whatever the caller supplied.
            pRequest.Source = AppointmentSubStatusSource.App;
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = pRequest
            }, mMicrosoftDateFormatSettings );
            // The caller's own request object, once completed, becomes the JsonData payload.
            string jsonRet =
                await mWebService.MakeRequest<BIAppointmentReturn>( "UpdateAppointmentSubStatus", jsonData, pAuth );
            try {
                ret = JsonConvert.DeserializeObject<BIAppointmentReturn>( jsonRet );
            } catch ( Exception ex ) {
                Console.WriteLine( ex );
            }
            return ret;
        }

        //get a customer's forms
        public async Task<BIFormExtListReturn> GetCustomerForms( SharedCore.AuthServices.LocalAuth pAuth,
            long pCustomerId, long pAppointmentId = 0 ) {
            BIFormExtListReturn ret = new BIFormExtListReturn();
            // When pAppointmentId is omitted it defaults to 0, so AppointmentId 0 is sent
            // alongside the customer id.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new GetFormsRequest() {
                    CompanyId = pAuth.CompanyId,
                    AppId = pAuth.CompanyId,
                    UserName = pAuth.UserName,
                    Password = pAuth.Password,
                    Lang = LanguageHelper.GetDeviceLanguage(),
                    CustomerId = pCustomerId,
                    AppointmentId = pAppointmentId
                }
            }, mMicrosoftDateFormatSettings );
            string jsonRet =
                await mWebService.MakeRequest<BIFormExtListReturn>( "GetCustomerForms", jsonData, pAuth );
            try {
                ret = JsonConvert.DeserializeObject<BIFormExtListReturn>( jsonRet );
            } catch ( Exception ex ) {
                Console.WriteLine( ex );
            }
            return ret;
        }

        //get the company's forms
        public async Task<BIFormExtListReturn> GetCompanyForms( SharedCore.AuthServices.LocalAuth pAuth ) {
            BIFormExtListReturn ret = new BIFormExtListReturn();
            // Uses the same GetFormsRequest as GetCustomerForms but sets no customer or
            // appointment id, leaving both at the model's defaults.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new GetFormsRequest() {
                    CompanyId = pAuth.CompanyId,
                    AppId = pAuth.CompanyId,
                    UserName = pAuth.UserName,
                    Password = pAuth.Password,
                    Lang = LanguageHelper.GetDeviceLanguage()
                }
            }, mMicrosoftDateFormatSettings );
            string jsonRet =
                await mWebService.MakeRequest<BIFormExtListReturn>( "GetCompanyForms", jsonData, pAuth );
            try {
                ret = JsonConvert.DeserializeObject<BIFormExtListReturn>( jsonRet );
            } catch ( Exception ex ) {
                Console.WriteLine( ex );
            }
            return ret;
        }

        //resend form email/sms reminder
        public async Task<SvcReturn> ResendFormReminder( SharedCore.AuthServices.LocalAuth pAuth,
            long pTrackingId ) {
            SvcReturn ret = new SvcReturn();
            // Identifies the reminder by pTrackingId alone, and the reply is parsed as SvcReturn.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new SendFormRemindersRequest() {
                    CompanyId = pAuth.CompanyId,
                    AppId = pAuth.CompanyId,
                    UserName = pAuth.UserName,
                    Password = pAuth.Password,
                    Lang = LanguageHelper.GetDeviceLanguage(),
                    TrackingId = pTrackingId
                }
            }, mMicrosoftDateFormatSettings );
            string jsonRet = await mWebService.MakeRequest<SvcReturn>( "ResendFormReminder", jsonData, pAuth );
            try {
                ret = JsonConvert.DeserializeObject<SvcReturn>( jsonRet );
            } catch ( Exception ex ) {
                Console.WriteLine( ex );
            }
            return ret;
        }

        //add custom form
        public async Task<BIFormExtListReturn> AddCustomerForm( SharedCore.AuthServices.LocalAuth pAuth,
            AddCustomerFormRequest pRequest ) {
            BIFormExtListReturn ret = new BIFormExtListReturn();
            // As in UpdateAppointmentSubStatus, credentials and language on pRequest are
            // overwritten from pAuth before serialization, but no Source is set here.
            pRequest.CompanyId = pAuth.CompanyId;
            pRequest.AppId = pAuth.CompanyId;
            pRequest.UserName = pAuth.UserName;
            pRequest.Password = pAuth.Password;
            pRequest.Lang = LanguageHelper.GetDeviceLanguage();
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = pRequest
            }, mMicrosoftDateFormatSettings );
            // The reply is parsed as BIFormExtListReturn, the same type returned by
            // GetCustomerForms and GetCompanyForms.
            string jsonRet =
                await mWebService.MakeRequest<BIFormExtListReturn>( "AddCustomerForm", jsonData, pAuth );
            try {
                ret = JsonConvert.DeserializeObject<BIFormExtListReturn>( jsonRet );
            } catch ( Exception ex ) {
                Console.WriteLine( ex );
            }
            return ret;
        }

        //get pdf for answer/embedded document
        public async Task<BIFormExtListReturn> GetFormPDFB64( SharedCore.AuthServices.LocalAuth pAuth,
            long pAnswerId ) {
            BIFormExtListReturn ret = new BIFormExtListReturn();
            // The request uses GetFormRequest keyed only by pAnswerId, and the reply shares the
            // BIFormExtListReturn type of the form list calls.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new GetFormRequest() {
                    CompanyId = pAuth.CompanyId,
                    AppId = pAuth.CompanyId,
                    UserName = pAuth.UserName,
                    Password = pAuth.Password,
                    Lang = LanguageHelper.GetDeviceLanguage(),
                    AnswerId = pAnswerId
                }
            }, mMicrosoftDateFormatSettings );
            string jsonRet =
                await mWebService.MakeRequest<BIFormExtListReturn>( "GetFormPDFB64", jsonData, pAuth );
            try {
                ret = JsonConvert.DeserializeObject<BIFormExtListReturn>( jsonRet );
            } catch ( Exception ex ) {
                Console.WriteLine( ex );
            }
            return ret;
        }

        //simplicity flow - check is vehicle is clocked in before checkin
        public async Task<BIVehicleStatusReturn> SimplicityCheckVehicleStatus( SharedCore.AuthServices.LocalAuth pAuth,
            long pCustomerId ) {
            BIVehicleStatusReturn ret = new BIVehicleStatusReturn();
            // Sends only the customer id in GetVehicleStatusRequest. ExternalLocationId and RO
            // stay at the model's defaults, unlike in GetVehicleStatusByRO.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new GetVehicleStatusRequest() {
                    CompanyId = pAuth.CompanyId,
                    AppId = pAuth.CompanyId,
                    UserName = pAuth.UserName,
                    Password = pAuth.Password,
                    Lang = LanguageHelper.GetDeviceLanguage(),
                    CustomerId = pCustomerId
                }
            }, mMicrosoftDateFormatSettings );
            string jsonRet =
                await mWebService.MakeRequest<BIVehicleStatusReturn>( "SimplicityCheckVehicleStatus", jsonData,
                    pAuth );
            try {
                ret = JsonConvert.DeserializeObject<BIVehicleStatusReturn>( jsonRet );
            } catch ( Exception ex ) {
                Console.WriteLine( ex );
            }
            return ret;
        }

        //check the status of a RO for a specific data pair - customerId + foreign location
        public async Task<BIVehicleStatusReturn> GetVehicleStatusByRO( SharedCore.AuthServices.LocalAuth pAuth,
            long pCustomerId, long pExternalLocationId, decimal pRO ) {
            BIVehicleStatusReturn ret = new BIVehicleStatusReturn();
            // Adds the external location id and the decimal RO to the same request model, so the
            // customer id, location and RO are sent together.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = new GetVehicleStatusRequest() {
                    CompanyId = pAuth.CompanyId,
                    AppId = pAuth.CompanyId,
                    UserName = pAuth.UserName,
                    Password = pAuth.Password,
                    Lang = LanguageHelper.GetDeviceLanguage(),
                    CustomerId = pCustomerId,
                    ExternalLocationId = pExternalLocationId,
                    RO = pRO
                }
            }, mMicrosoftDateFormatSettings );
            string jsonRet =
                await mWebService.MakeRequest<BIVehicleStatusReturn>( "GetVehicleStatusByRO", jsonData, pAuth );
            try {
                ret = JsonConvert.DeserializeObject<BIVehicleStatusReturn>( jsonRet );
            } catch ( Exception ex ) {
                Console.WriteLine( ex );
            }
            return ret;
        }

        #region account recovery

        /// <summary>
        /// request a recover account code - by sms
        /// </summary>
        /// <param name="pRequest"></param>
        /// <returns></returns>
        public async Task<SvcReturn> RecoverAccountCodeBySMS( RecoverAccountCodeRequest pRequest ) {
            SvcReturn ret = new SvcReturn();
            // Serializes pRequest unchanged: no credentials or device language are added, and
            // MakeRequest is called without a LocalAuth. The caller must therefore fill every
            // field the operation needs.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = pRequest
            }, mMicrosoftDateFormatSettings );
            string jsonRet = await mWebService.MakeRequest<SvcReturn>("RecoverAccountCodeBySMS", jsonData);
            try {
                ret = JsonConvert.DeserializeObject<SvcReturn>( jsonRet );
            } catch ( Exception ex ) {
                // Only the stack trace is printed, so the exception's message and type are not
                // written out.
                Console.WriteLine( ex.StackTrace );
            }
            return ret;
        }
        
        /// <summary>
        /// request a recover account code - by email
        /// </summary>
        /// <param name="pRequest"></param>
        /// <returns></returns>
        public async Task<SvcReturn> RecoverAccountCodeByEmail( RecoverAccountCodeRequest pRequest ) {
            SvcReturn ret = new SvcReturn();
            // Differs from RecoverAccountCodeBySMS only in the operation name; the same
            // RecoverAccountCodeRequest type is sent.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = pRequest
            }, mMicrosoftDateFormatSettings );
            string jsonRet = await mWebService.MakeRequest<SvcReturn>("RecoverAccountCodeByEmail", jsonData);
            try {
                ret = JsonConvert.DeserializeObject<SvcReturn>( jsonRet );
            } catch ( Exception ex ) {
                Console.WriteLine( ex.StackTrace );
            }
            return ret;
        }
        /// <summary>
        /// checks if a code received is valid for recovery purposes
        /// </summary>
        /// <param name="pRequest"></param>
        /// <returns></returns>
        public async Task<BIUserReturn> VerifyRecoverAccountCode( VerifyRecoverAccountCodeRequest pRequest ) {
            BIUserReturn rvalue = new BIUserReturn();
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = pRequest
            }, mMicrosoftDateFormatSettings );
            // Sent without auth, and the reply is parsed as BIUserReturn. This is the only
            // recovery call here whose result type is not SvcReturn.
            string jsonRet = await mWebService.MakeRequest<BIUserReturn>( "VerifyRecoverAccountCode", jsonData );
            try {
                rvalue = JsonConvert.DeserializeObject<BIUserReturn>( jsonRet );
            } catch ( Exception ex ) {
                Console.WriteLine( ex.StackTrace );
            }
            return rvalue;
        }

        /// <summary>
        /// update a recovered account using the code sent by email/sms
        /// </summary>
        /// <param name="pRequest"></param>
        /// <returns></returns>
        public async Task<SvcReturn> UpdateRecoveredAccount( UpdateRecoveredProfileRequest pRequest ) {
            SvcReturn rvalue = new SvcReturn();
            // Like the other recovery calls, pRequest goes out as given without a LocalAuth, and a
            // parse failure returns an empty SvcReturn.
            string jsonData = JsonConvert.SerializeObject( new {
                JsonData = pRequest
            }, mMicrosoftDateFormatSettings );
            string jsonRet = await mWebService.MakeRequest<SvcReturn>("UpdateRecoveredAccount", jsonData);
            try {
                rvalue = JsonConvert.DeserializeObject<SvcReturn>( jsonRet );
            } catch ( Exception ex ) {
                Console.WriteLine( ex.StackTrace );
            }
            return rvalue;
        }

        #endregion
    }
}
