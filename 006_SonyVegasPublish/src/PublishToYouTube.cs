using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.Drawing;
using Sony.Vegas;

namespace Sony.Vegas.Publish
{
    //
    // This class implements the main command for Publish To YouTube.
    //
    class PublishToYouTube : CustomCommand
    {
        private const string GoogleDeveloperKey    = "YOUR_DEVELOPER_KEY";
        private const string GoogleClientID        = "YOUR_CLIENT_ID";
        private const string SourceApplicationName = "Sony-Vegas-Pro";

        private const string YouTubeServiceName    = "youtube";
        // The site's address is one setting (VIDEOSITE_URL, the local stand-in), read where each URL is used.
        private static string SiteURL              { get { return Environment.GetEnvironmentVariable("VIDEOSITE_URL") ?? "http://127.0.0.1:8480"; } }
        private static string ClientLoginURL       { get { return SiteURL + "/youtube/accounts/ClientLogin"; } }
        private static string UploadVideoURL       { get { return SiteURL + "/feeds/api/users/default/uploads"; } }
        private static string UnlockCaptchaURL     { get { return SiteURL + "/accounts/DisplayUnlockCaptcha"; } }
        private const string MediaCategoriesREZ    = "Sony.Vegas.Publish.YouTubeCategories.xml";

        private static string UpdateDataURL        { get { return SiteURL; } }
        private const string DeveloperTagScheme    = "http://gdata.youtube.com/schemas/2007/developertags.cat";

        private const string AppXmlns              = "http://www.w3.org/2007/app";
        private const string AtomXmlns             = "http://www.w3.org/2005/Atom";
        private const string MediaXmlns            = "http://search.yahoo.com/mrss/";
        private const string YouTubeXmlns          = "http://gdata.youtube.com/schemas/2007";

        private const string MultipartBoundary     = "Sony.Vegas.Publish.YouTube.150C9EC3E1F74C189040E74C3D81DE14.YouTube.Publish.Vegas.Sony";
        private const string PrefsFileName         = "YouTubeUploadPrefs.xml";


        //
        // We are using AVC (i.e. DVD Architect) video renderer templates that
        //   are appropriate for publishing to the website.  To make our code
        //   more stable at runtime, we aren't going to use LRZ() strings to
        //   reference the template names.  Instead we are going to hard code
        //   the Template ClassIDs.
        //
        static Guid CLSID_SfMP4RenderClass_Preset_Internet_1080p_Video    = new Guid(0x6cc295b5, 0x2487, 0x456d, 0xb4, 0x0d, 0x2a, 0xa0, 0x01, 0x33, 0xe9, 0x78);
        static Guid CLSID_SfMP4RenderClass_Preset_Internet_720p_Video     = new Guid(0xf0666dfa, 0x7e74, 0x49d1, 0x9d, 0xc6, 0x12, 0x2c, 0x62, 0xb0, 0x1c, 0xb3);
        static Guid CLSID_SfMP4RenderClass_Preset_Internet_480p_Video     = new Guid(0xf076ea73, 0xaacf, 0x4743, 0xa5, 0x2c, 0x54, 0x9e, 0xea, 0x90, 0xe1, 0xfb);
        static Guid CLSID_SfMP4RenderClass_Preset_Internet_360p_Video     = new Guid(0xdc1a58ba, 0x549e, 0x4a91, 0x92, 0x5f, 0xba, 0x33, 0x19, 0xe9, 0xa1, 0x30);

        static Guid CLSID_SfMP4RenderClass_Preset_Internet_480p_4_3_Video = new Guid(0x0d251b6e, 0x6271, 0x47ec, 0xa8, 0xd3, 0xcf, 0xb5, 0xb8, 0xee, 0x0f, 0x4e);
        static Guid CLSID_SfMP4RenderClass_Preset_Internet_360p_4_3_Video = new Guid(0xea345a6d, 0xed81, 0x462f, 0x9d, 0x52, 0x0a, 0x87, 0xab, 0x6f, 0x30, 0x55);

        static Guid GuidProjectFields = new Guid("C21175A5-8C8B-4858-B41D-819F38BD40B2");


        //
        // These are the customizable user preferences.
        //
        internal string Username                 = String.Empty;
        internal string Password                 = String.Empty;
        internal bool   VideoPrivate             = false;
        internal int    VideoQuality             = 0;
        internal bool   LoopRegionOnly           = true;

        internal int    MaxUploadSeconds         = 900; // 15 minutes
        internal int    MaxUploadMB              = 2048; // 2 gigabytes

        internal bool   KeepUploadFiles          = true;

        // These are the video meta data fields.
        internal string VideoTitle               = String.Empty;
        internal string VideoDescription         = String.Empty;
        internal MediaCategory VideoCategory     = null;
        internal string VideoKeywords            = String.Empty;

        // These are the special characters we should remove from keywords.
        //   They may cause problems if we bundle keywords into RSS/XML/HTML tags.
        public static char[] InvalidMediaRSSChars= new char[] { '<', '>' };

        // We don't know limits on these, but we will want to use these to double-
        //   check the validity of our meta data as it is entered by the user.
        //   Then we won't have to wait to get the XML error response.
        public const int    MediaTitleMaxLength        = 60;
        public const int    MediaDescriptionMaxLength  = 5000;
        public const int    MediaKeywordsMaxLength     = 120;
        public const int    MediaKeywordMaxLength      = 25;
        public const int    MediaKeywordMinLength      = 2;

        //
        // These are the internal state variables.
        //
        protected readonly   Vegas      myVegas;
        protected readonly   Project    myProject;
        internal bool    ShouldSavePrefs = false;
        internal bool    ShouldSaveFields = false;

        private   XmlDocument  myPrefs;
        private   string       myPrefsPath;
        private   Exception    LoadCategoriesError = null;

        protected string       AuthenticationToken = null;
        protected string       UploadFile          = null;

        protected ProgressWorker LoginWorker       = null;
        protected Exception      LoginError        = null;

        protected YouTubeUploadDialog UploadDialog = null;
        protected ProgressWorker      UploadWorker = null;
        protected ProgressEventArgs   UploadWorkArgs = null;
        protected Exception           UploadError  = null;
        protected UploadStatusDialog  UploadStatusDlg;
        protected DateTime      UploadStartTime    = DateTime.MinValue;

        protected string EditVideoUrl              = null;

        public MediaCategory[] MediaCategories     = null;

        private Renderer myAVCRenderer             = null;

        public bool ProjectIsWidescreen            = false;
        public Stereo3DOutputMode ProjectS3DMode   = Stereo3DOutputMode.Off;
        public bool ProjectS3DSwapped              = false;

        protected string ProductIDTag              = null;

        private string LRZ(string rezID)
        {
            return PublishModule.LRZ(rezID);
        }

        //
        // Construct the command object.
        //
        public PublishToYouTube(Vegas vegas)  : base(CommandCategory.Web, "PublishToYouTube")
        {
            myVegas = vegas;
            myProject = vegas.Project;

            DisplayName = LRZ("ytCmdDisplayName");
            CanAddToToolbar = false;
            CanAddToMenu = false;
            CanAddToKeybindings = false;

            // Preferences are saved when the domain unloads, so changes made in any invocation
            // persist once, at shutdown.
            AppDomain.CurrentDomain.DomainUnload += new EventHandler(HandleDomainUnload);
        }

        public void HandleDomainUnload(Object sender, EventArgs args)
        {
            SavePrefs();
        }

        //
        // Schedule the next stage in the command execution.
        //
        protected void NextCommandState()
        {
            // The command re-enters OnInvoked through the host, so every state change must leave
            // fields that OnInvoked reads in a consistent state.
            myVegas.InvokeCommand(this);
        }

        //
        // Entry into the command.
        //
        protected override void OnInvoked(EventArgs args)
        {
            try
            {
                LoadDeveloperTags();
                LoadPrefs();

                // The first invocation only starts loading the categories. The completion of that
                // load invokes the command again, and that second pass shows the dialog.
                if (MediaCategories == null)
                {
                    LoadCategories();
                }
                else
                {
                    CheckProjectState();
                    LoadFields();

                    UploadDialog = new YouTubeUploadDialog(this);
                    UploadDialog.HelpRequested += new HelpEventHandler(HandleHelpRequested);
                    if (DialogResult.OK == UploadDialog.ShowDialog(myVegas.MainWindow))
                    {
                        if(Username != UploadDialog.UsernameEntry.Text)
                        {
                            Username = UploadDialog.UsernameEntry.Text;
                            ShouldSavePrefs = true;
                        }

                        //
                        // We don't save the password, just use it for Login.
                        //
                        Password = UploadDialog.PasswordEntry.Text;

                        if(VideoPrivate != UploadDialog.PrivateButton.Checked)
                        {
                            VideoPrivate = UploadDialog.PrivateButton.Checked;
                            ShouldSavePrefs = true;
                        }

                        // Quality is stored as 0 for the standard preset and 1 for the better one;
                        // FindRenderTemplate and EstimateUploadMB read it the same way.
                        Int32 newQuality = 0;
                        if(UploadDialog.BetterQualityButton.Checked)
                        {
                            newQuality = 1;
                        }
                        if(VideoQuality != newQuality)
                        {
                            VideoQuality = newQuality;
                            ShouldSavePrefs = true;
                        }

                        //
                        // Loop Region Only is a special case of us saving 2 values.
                        //
                        if(HasLoopRegion())
                        {
                            if(LoopRegionOnly != UploadDialog.LoopRegionOnlyButton.Checked)
                            {
                                LoopRegionOnly = UploadDialog.LoopRegionOnlyButton.Checked;
                                ShouldSavePrefs = true;
                            }
                        }

                        if(VideoTitle != UploadDialog.TitleEntry.Text)
                        {
                            VideoTitle = UploadDialog.TitleEntry.Text;
                            ShouldSaveFields = true;
                        }
                        if(VideoDescription != UploadDialog.DescriptionEntry.Text)
                        {
                            VideoDescription = UploadDialog.DescriptionEntry.Text;
                            ShouldSaveFields = true;
                        }
                        MediaCategory cat = (UploadDialog.CategoryCombo.SelectedItem as MediaCategory);
                        if(cat != null && VideoCategory !=cat)
                        {
                            VideoCategory = cat;
                            ShouldSaveFields = true;
                        }
                        if(VideoKeywords != UploadDialog.KeywordsEntry.Text)
                        {
                            VideoKeywords = UploadDialog.KeywordsEntry.Text;
                            ShouldSaveFields = true;
                        }
                        // The fields are written into the project's custom data inside an undo
                        // block only when something changed, so an unchanged dialog adds no undo
                        // step.
                        SaveFields();

                        //
                        // If these are reversed then we have to do prerender length check
                        //   logic inside CheckRenderSize.
                        //
                        if(!CheckRenderLength())
                        {
                            WarnUploadSize(true);
                        }
                        else if(!CheckRenderSize(true))
                        {
                            WarnUploadSize(false);
                        }
                        else
                        {
                            DoLogin();
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                myVegas.ShowError(LRZ("errUnexpected"), ex.ToString());
            }
            finally
            {
                // The base handler always runs, even when this invocation failed or only started
                // loading categories.
                base.OnInvoked(args);
            }
        }

        private void WarnUploadSize(bool tooLong)
        {
            YouTubeErrorDialog errDlg = new YouTubeErrorDialog();
            errDlg.ErrorIcon     = SystemIcons.Warning;
            errDlg.Text          = LRZ("ytCaptionUploadSize");
            if(tooLong)
            {
                errDlg.ErrorMessage  = LRZ("ytMsgUploadTooLong");
            }
            else if(VideoQuality == 0)
            {
                errDlg.ErrorMessage  = LRZ("ytMsgUploadSizePrerender");
            }
            else
            {
                errDlg.ErrorMessage  = LRZ("ytMsgUploadSizePrerenderQuality");
            }
            errDlg.CancelButton  = errDlg.AddButton(LRZ("btnCancel"), DialogResult.Cancel, true);
            errDlg.AcceptButton  = errDlg.AddButton(LRZ("btnUpload"), DialogResult.OK,     false);

            DialogResult result  = errDlg.ShowDialog(myVegas.MainWindow);

            // If the user wants to upload anyway, proceed to login.
            if(DialogResult.OK == result)
            {
                DoLogin();
            }
        }

        //
        // In preparation for doing long running web network commands, we should
        //   create a worker thread, which the user can cancel.
        //
        private void DoLogin()
        {
            try
            {
                LoginError = null;
                LoginWorker = new ProgressWorker();
                LoginWorker.ProgressText  = LRZ("ytProgLogin");
                LoginWorker.BlockUserInput= true;
                LoginWorker.SerializeWork = true;
                LoginWorker.DoWork       += new ProgressEventHandler(DoLoginWork);
                LoginWorker.CompleteWork += new ProgressEventHandler(CompleteLoginWork);
                myVegas.QueueProgressWorker(LoginWorker);
            }
            catch (Exception ex)
            {
                // If we fail just inform users.  They can retry manually if they want.
                //   They should already know why they couldn't connect to YouTube.
                myVegas.ShowError(LRZ("ytErrFailInitLogin"), ex.ToString());
                LoginError   = null;
                LoginWorker  = null;
            }
        }

        //
        // This work routine logins and obtains the AuthorizationToken.
        // For more information see:  http://code.google.com/apis/youtube/developers_guide_protocol_clientlogin.html
        private void DoLoginWork(Object sender, ProgressEventArgs args)
        {
            try
            {
                Uri licenseServiceUrl = new Uri(ClientLoginURL);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(licenseServiceUrl);
                // Keep-alive is off, so each request uses its own connection.
                request.KeepAlive     = false;
                AuthenticationToken   = null;

                StringBuilder sb = new StringBuilder();
                sb.Append("Email=");
                sb.Append(UrlEncode(Username));
                sb.Append("&Passwd=");
                sb.Append(UrlEncode(Password));
                sb.Append("&service=");
                sb.Append(UrlEncode(YouTubeServiceName));
                sb.Append("&source=");
                sb.Append(UrlEncode(SourceApplicationName));
                sb.Append("&accountType=HOSTED_OR_GOOGLE");

                // ASCII encoding is enough only for characters that UrlEncode leaves unchanged;
                // any other character becomes '?'.
                ASCIIEncoding encoding = new ASCIIEncoding();
                byte[] bytes = encoding.GetBytes(sb.ToString());

                request.ContentType   = "application/x-www-form-urlencoded";
                request.ContentLength = bytes.Length;
                request.Method        = "POST";

                Stream requestStream = request.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();

                using(HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new ApplicationException(String.Format(LRZ("ytErrFailLoginCode"), (Int32)response.StatusCode));
                    }
                    else if(!response.ContentType.StartsWith("text"))
                    {
                        throw new ApplicationException(String.Format(LRZ("ytErrBadLoginContentType"), response.ContentType));
                    }
                    else
                    {
                        using(Stream stream = response.GetResponseStream())
                        {
                            TokenTable tokens = new TokenTable(stream);
                            // The response body is a set of name=value lines. The token is taken
                            // from the "Auth" entry, and an empty value counts as a failure.
                            if(!tokens.TryGetValue("Auth", out AuthenticationToken))
                            {
                                throw new ApplicationException(LRZ("ytErrNoAuthToken"));
                            }
                            if(String.IsNullOrEmpty(AuthenticationToken))
                            {
                                throw new ApplicationException(LRZ("ytErrNoAuthToken"));
                            }
                        }
                    }
                }
            }
            catch(WebException webEx)
            {
                LoginError = CreateLoginError(webEx);
            }
            catch(Exception ex)
            {
                LoginError = ex;
            }
        }

        //
        // If we get a Web Exception then let's try and do a better job of
        //   understanding the real error condition through the Error token.
        //   Just in case the Web Exception return info is hard to understand.
        //   The description of these errors can be found at:
        //     http://code.google.com/apis/youtube/developers_guide_protocol_clientlogin.html#ClientLogin_Response_Errors
        private Exception CreateLoginError(WebException webErr)
        {
            try
            {
                TokenTable tokens;
                using(HttpWebResponse response = (HttpWebResponse)webErr.Response)
                {
                    // In case the error response type is from a non-text document.
                    if(!response.ContentType.StartsWith("text"))
                    {
                        return webErr;
                    }
                    using(Stream responseStream = response.GetResponseStream())
                    {
                        tokens = new TokenTable(responseStream);
                    }
                }
                string detailError;
                if(!tokens.TryGetValue("Error", out detailError))
                {
                    return webErr;
                }
                if(String.IsNullOrEmpty(detailError))
                {
                    return webErr;
                }
                // A captcha requirement gets its own exception type, so the error dialog can offer
                // the unlock page.
                if("CaptchaRequired" == detailError)
                {
                    return new CaptchaRequiredException(LRZ("ytErrCaptchaRequired"));
                }
                else
                {
                    // Other server error codes are looked up as resources named "ytErr:Login:"
                    // followed by the code. Unknown codes fall back to a generic message that
                    // shows the code.
                    string errStringTag   = String.Format("ytErr:Login:{0}", detailError);
                    string errString      = PublishModule.TheResourceManager.GetString(errStringTag, PublishModule.TheCultureInfo);
                    
                    if(String.IsNullOrEmpty(errString))
                    {
                        return new ApplicationException(String.Format(LRZ("ytErrLoginOther"), detailError));
                    }
                    else
                    {
                        return new ApplicationException(errString);
                    }
                }
            }
            catch(Exception)
            {
            }
            return webErr;
        }

        //
        // Present the results of the login work to user.
        //
        private void CompleteLoginWork(Object sender, ProgressEventArgs args)
        {
            try
            {
                // A cancelled login only updates the progress text; no dialog is shown and nothing
                // further starts.
                if(LoginWorker.Canceled)
                {
                    LoginWorker.ProgressText = LRZ("ytProgLoginCanceled");
                }
                else if(LoginError != null)
                {
                    YouTubeErrorDialog errDlg = new YouTubeErrorDialog();
                    errDlg.Text          = LRZ("ytCaptionLoginError");

                    if(LoginError is CaptchaRequiredException)
                    {
                        errDlg.ErrorMessage  = String.Format(LRZ("ytMsgFailLoginCaptcha"), LoginError.Message);
                        errDlg.CancelButton  = errDlg.AddButton(LRZ("btnCancel"),          DialogResult.Cancel, false);
                        errDlg.AcceptButton  = errDlg.AddButton(LRZ("ytBtnUnlockCaptcha"), DialogResult.OK,   true);
                        errDlg.AddButton(LRZ("btnRetry"), DialogResult.Retry,  false);
                    }
                    else
                    {
                        errDlg.ErrorMessage  = String.Format(LRZ("ytMsgFailLogin"), LoginError.Message);
                        errDlg.CancelButton  = errDlg.AddButton(LRZ("btnCancel"), DialogResult.Cancel, false);
                        errDlg.AcceptButton  = errDlg.AddButton(LRZ("btnRetry"),  DialogResult.Retry,  true);
                    }

                    DialogResult result = errDlg.ShowDialog(myVegas.MainWindow);

                    // If the user wants to retry then the previous UploadDialog information
                    //   will be preserved as the default and show it as we saved it last.
                    if(DialogResult.Retry == result)
                    {
                        NextCommandState();
                    }
                    else if(DialogResult.OK == result)
                    {
                        Process.Start(UnlockCaptchaURL);
                    }
                }
                else
                {
                    // We could quietly proceed, but why don't we inform the user?
                    LoginWorker.ProgressText = LRZ("ytProgLoginComplete");

                    // The render starts only after a successful login; the upload later logs in
                    // again before sending.
                    StartRender();
                }
            }
            catch(Exception ex)
            {
                myVegas.ShowError(LRZ("errUnexpected"), ex.ToString());
            }
            finally
            {
                LoginError   = null;
                LoginWorker  = null;
            }
        }

        //
        // As of Vegas 11.0 the Renderers list is static.  So we can hard code the
        //   renderer and template ClassIDs rather than risk that the users don't
        //   have the standard DVD Architect installed or that they have a customized
        //   version that changes their templates.
        private RenderTemplate FindRenderTemplate(int videoQuality)
        {
            if(null == myAVCRenderer)
            {
                myAVCRenderer = myVegas.Renderers.FindByClassID(Renderer.CLSID_CSfMCMP4RenderFileClass_2);
                if(null == myAVCRenderer)
                {
                    throw new ApplicationException(LRZ("errRendererNotFound"));
                }
            }
            
            bool isWidescreen   = ShouldUseWS();
            // High definition here means a project height of 720 or more. Heights from 720 up to
            // 1079 pick the 720p preset at better quality; 1080 and above pick 1080p.
            bool highDefinition = (720 <= myVegas.Project.Video.Height);

            // For 4:3 projects only the height-independent 4:3 presets are used, even for tall
            // frames.
            if(!isWidescreen)
            {
                if(videoQuality == 0)
                {
                    return myAVCRenderer.Templates.FindByGuid(CLSID_SfMP4RenderClass_Preset_Internet_360p_4_3_Video);
                }
                else
                {
                    // Who knows?  Sometimes the 4:3 for * presets beat the regualar one and sometimes the reverse.
                    return myAVCRenderer.Templates.FindByGuid(CLSID_SfMP4RenderClass_Preset_Internet_480p_4_3_Video);
                }
            }
            else
            {
                if(!highDefinition)
                {
                    if(videoQuality == 0)
                    {
                        return myAVCRenderer.Templates.FindByGuid(CLSID_SfMP4RenderClass_Preset_Internet_360p_Video);
                    }
                    else
                    {
                        return myAVCRenderer.Templates.FindByGuid(CLSID_SfMP4RenderClass_Preset_Internet_480p_Video);
                    }
                }
                else
                {
                    if(videoQuality == 0)
                    {
                        return myAVCRenderer.Templates.FindByGuid(CLSID_SfMP4RenderClass_Preset_Internet_480p_Video);
                    }
                    else if(1080 > myVegas.Project.Video.Height)
                    {
                        return myAVCRenderer.Templates.FindByGuid(CLSID_SfMP4RenderClass_Preset_Internet_720p_Video);
                    }
                    else
                    {
                        return myAVCRenderer.Templates.FindByGuid(CLSID_SfMP4RenderClass_Preset_Internet_1080p_Video);
                    }
                }
            }
        }

        //
        // Render the project to a uniquely named file with the template
        //   chosen for the video quality and frame size.
        //
        private void StartRender()
        {
            try
            {
                RenderArgs renderArgs   = new RenderArgs(myVegas.Project);

                renderArgs.RenderTemplate = FindRenderTemplate(VideoQuality);
                if(null == renderArgs.RenderTemplate)
                {
                    throw new ApplicationException(LRZ("errRenderTemplateNotFound"));
                }

                //
                // Get the filename and path for the video we are going to render.
                //
                string renderPath = null;
                try
                {
                    renderPath = myVegas.Project.DefaultRenderPath;
                }
                catch
                {
                }
                // An unset or missing default render folder falls back to the user's documents
                // folder.
                if(renderPath == null || !Directory.Exists(renderPath))
                {
                    renderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                int attempts  = 0;
                string slugFormat  = LRZ("ytfmtSlugName");
                // Up to ten random names are tried. A clash is unlikely with GUID names, but the
                // loop bounds the search.
                while(attempts < 10)
                {
                    Guid slugName      = Guid.NewGuid();
                    renderArgs.OutputFile  = Path.Combine(renderPath, String.Format(slugFormat, slugName.ToString("N")));
                    if(!File.Exists(renderArgs.OutputFile))
                    {
                        break; // Use this file!
                    }
                    attempts++;
                }
                // After a successful break attempts is below 10, so reaching 10 means that every
                // name was taken.
                if(attempts >= 10)
                {
                    throw new ApplicationException(LRZ("ytErrFailSlugName"));
                }
                UploadFile   = renderArgs.OutputFile;

                // Loop Region Render Flags.
                renderArgs.UseSelection = LoopRegionOnly && HasLoopRegion();

                // 3D projects are always rendered side by side at half width, matching the 3D
                // keyword tag added in CreateEntryDoc.
                if(ProjectIs3D() && Stereo3DOutputMode.SideBySideHalf != ProjectS3DMode)
                {
                    renderArgs.Stereo3DModeOverride = Stereo3DOutputMode.SideBySideHalf;
                }

                // The handler is added before BeginRender so that a render that finishes at once
                // is not missed. Every path that does not end Pending removes it again.
                myVegas.RenderFinished += new RenderStatusEventHandler(HandleRenderFinished);
                RenderStatus status = myVegas.BeginRender(renderArgs);

                switch(status)
                {
                case RenderStatus.Canceled:
                    // User notified in dialog.
                    break;

                case RenderStatus.InvalidArgument:
                    // A render may already be in progress.
                    myVegas.RenderFinished -= new RenderStatusEventHandler(HandleRenderFinished);
                    break;

                case RenderStatus.Pending:
                    // The normal case.  We should install a render complete handler that
                    //   will run when the render completes.
                    break;

                case RenderStatus.Complete:
                default:
                    //
                    // If it finished as soon as it begins then our HandleRenderFinished should have been called.
                    //   Not likely in this situation since we would have to be rendering an empty project.
                    //   Unhandled.
                    //
                    myVegas.RenderFinished -= new RenderStatusEventHandler(HandleRenderFinished);
                    throw new ApplicationException(LRZ("ytErrFailStartRender"));
                }
            }
            catch(Exception ex)
            {
                myVegas.ShowError(LRZ("ytErrFailRender"), ex.ToString());
            }
        }

        private void HandleRenderFinished(Object sender, RenderStatusEventArgs args)
        {
            // Register this exactly once!
            myVegas.RenderFinished -= new RenderStatusEventHandler(HandleRenderFinished);

            if(RenderStatus.Complete == args.Status)
            {
                if(CheckRenderSize(false))
                {
                    StartUpload();
                }
                else
                {
                    // If the user has reduced the video quality then they should
                    //   start over again, but if they don't, let them choose how to continue.
                    YouTubeErrorDialog errDlg = new YouTubeErrorDialog();
                    errDlg.ErrorIcon     = SystemIcons.Warning;
                    errDlg.Text          = LRZ("ytCaptionUploadSize");
                    errDlg.ErrorMessage  = LRZ("ytMsgRenderTooBig");
                    errDlg.CancelButton  = errDlg.AddButton(LRZ("btnCancel"), DialogResult.Cancel, false);
                    // Save moves the rendered file to a place the user chooses instead of
                    // uploading it.
                    errDlg.AcceptButton  = errDlg.AddButton(LRZ("btnSave"),   DialogResult.OK,    true);
                    errDlg.AddButton(LRZ("btnUpload"), DialogResult.Retry,     false);

                    DialogResult result  = errDlg.ShowDialog(myVegas.MainWindow);

                    // If the user wants to upload anyway, go ahead with the rendered file.
                    if(DialogResult.Retry == result)
                    {
                        StartUpload();
                    }
                    else if(DialogResult.OK == result)
                    {
                        SaveUploadFile();
                        CleanUpUpload(false);
                    }
                    else
                    {
                        CleanUpUpload(false);
                    }
                }
            }
            else if(RenderStatus.InvalidArgument == args.Status)
            {
                // A confused user might invoke during rendering.
                CleanUpUpload(false);
            }
            else
            {
                // System Faults are thrown as exceptions, so we will get an internal non-friendly
                //   error message if it happens with the core rendering system.  We shouldn't throw
                //   an exception here, because the user doesn't know why they website upload failed.
                myVegas.ShowError(LRZ("ytErrFailRender"));
                CleanUpUpload(false);
            }
        }

        //
        // Check to see if we are using a larger Loop Region or Entire Project render.
        //   (The latter having precedence for estimation.)
        // Make sure it is not too large for uploading to the web site.
        //
        private bool CheckRenderLength()
        {
            Timecode maxTimecode  = ProjectTimecode.FromSeconds(myVegas.Project, MaxUploadSeconds);
            Timecode vidLength;
            if(LoopRegionOnly && HasLoopRegion())
            {
                vidLength = myVegas.Transport.LoopRegionLength;
            }
            else
            {
                //BUGBUG:  This may not be accurate, depending on the frame rate and frame size changes.
                vidLength = myVegas.Project.Length;
            }
            // The length limit is inclusive, so a video of exactly MaxUploadSeconds passes.
            return (vidLength <= maxTimecode);
        }

        //
        // Let's check the MB size of the resulting upload stream versus our limit.
        //   This needs to be after encoding and multiplexing, which can be a surprise
        //   variable due to movie content variations.
        //
        private bool CheckRenderSize(bool isPrerender)
        {
            try
            {
                double uploadMB;
                if(isPrerender)
                {
                    uploadMB = EstimateUploadMB(); // estimate, not exact.
                }
                else
                {
                    FileInfo info = new FileInfo(UploadFile);
                    // The size is converted to decimal megabytes (10^6 bytes), not 2^20. For
                    // example, 2,147,483,648 bytes is about 2147.5 MB, which is over the 2048
                    // limit.
                    uploadMB  = info.Length * 0.000001;
                }
                // The limit is exclusive, so an upload of exactly MaxUploadMB fails the check.
                if(uploadMB < this.MaxUploadMB)
                {
                    return true;
                }
            }
            catch(Exception ex)
            {
                myVegas.ShowError(LRZ("errUnexpected"), ex.ToString());
            }

            return false;
        }

        //
        // With all of the logins, renders and checks done we can finally start doing
        //   the real work in a worker thread so that we can cancel it.
        //
        private void StartUpload()
        {
            try
            {
                UploadWorker                    = new ProgressWorker();
                UploadStatusDlg               = new UploadStatusDialog();
                UploadStatusDlg.EditButton.Click += EditUpload;
                UploadStatusDlg.CloseButton.Click += CloseUpload;

                EditVideoUrl                    = null;

                UploadWorker.ProgressText       = LRZ("ytProgUpload");
                UploadWorker.BlockUserInput     = true;
                UploadWorker.SerializeWork      = true;
                UploadWorker.DoWork            += new ProgressEventHandler(DoUploadWork);
                UploadWorker.CompleteWork      += new ProgressEventHandler(CompleteUploadWork);
                UploadWorker.StatusUpdate      += new EventHandler(UpdateUploadStatus);
                UploadWorker.StatusDialog       = UploadStatusDlg;
                UploadWorker.KeepStatusDialog   = false;
                myVegas.QueueProgressWorker(UploadWorker);
            }
            catch (Exception ex)
            {
                // If this fails all previous efforts will go to waste...  that's why we have a consistency
                //   check before this.  But there could be a low memory issue.
                myVegas.ShowError(LRZ("ytErrStartUpload"), ex.ToString());
                // Clearing the fields after a failed start leaves no half-built worker for
                // CloseUpload or the status handlers to find.
                UploadWorker     = null;
                UploadStatusDlg = null;
            }
        }

        public void CheckUserCanceledUpload()
        {
            // The lock guards UploadWorkArgs, which CloseUpload on the UI thread and DoUploadWork
            // on the worker thread both touch.
            lock(this)
            {
                // We are canceled either if the UploadWorker is canceled or if the CloseUpload is
                //   being invoked.
                if(null != UploadWorkArgs && UploadWorkArgs.Cancel)
                {
                    throw new UserCanceledUploadException();
                }
                if(null != UploadWorker && UploadWorker.Canceled)
                {
                    throw new UserCanceledUploadException();
                }
            }
        }

        //
        // Upload the video to the YouTube server as a mime-multipart HTTP POST request.
        //   The metadata entry is sent first, followed by the media file.
        // The order and format required for mime-multipart is described at:
        //   http://code.google.com/apis/youtube/developers_guide_protocol_direct_uploading.html#Mime_Multipart
        //
        private void DoUploadWork(Object sender, ProgressEventArgs args)
        {
            lock(this)
            {
                // Publishing the args under the lock lets CloseUpload request a cancel through
                // them for as long as this work runs.
                UploadWorkArgs   = args;
            }

            HttpWebRequest    request       = null;
            BinaryWriter      requestStream = null;

            try
            {
                // We check at the start of the operation.
                CheckUserCanceledUpload();

                //
                // The earlier login may have timed out, so login again before the upload.
                //
                LoginError = null;
                // This login runs again on the worker thread and replaces AuthenticationToken,
                // which AddCommonRequestHeaderInfo then reads.
                DoLoginWork(sender, args);
                if(null != LoginError)
                {
                    // Login failures are rethrown so that they go through the same error reporting
                    // as upload failures.
                    throw LoginError;
                }
                CheckUserCanceledUpload();

                //
                // Setup the Metadata entry, multipart header and final boundary.
                //
                FileInfo uploadFileInfo = new FileInfo(UploadFile);

                XmlDocument entryDoc    = CreateEntryDoc(false);
                byte[] entryBytes       = MakeEntryPart(entryDoc, uploadFileInfo, true);

                byte[] boundaryFinal    = MakeFinalPart();

                // The Content-Length must equal exactly the bytes written below: entry part, raw
                // file, then final boundary. Any change to those writes must change this sum, or
                // the request will fail.
                long uploadTotalBytes   = entryBytes.Length + uploadFileInfo.Length + boundaryFinal.Length;

                UploadWorker.ProgressMin   = 0;
                UploadWorker.ProgressMax   = uploadTotalBytes;

                // This is the target upload resource.
                Uri uploadUri             = new Uri(UploadVideoURL);
                request                   = (HttpWebRequest)WebRequest.Create(uploadUri);
                // The boundary in this header must match the one used by MakeEntryPart and
                // MakeFinalPart, and it must not appear inside the file or the entry XML.
                AddCommonRequestHeaderInfo(ref request, "POST", uploadTotalBytes, String.Format("multipart/related; boundary={0}", MultipartBoundary));
                request.Headers.Add(String.Format("Slug: {0}", uploadFileInfo.Name));

                long uploadProgressBytes  = 0;
                UploadStartTime           = DateTime.Now;
                UpdateUploadProgress(uploadProgressBytes, uploadTotalBytes);
                requestStream           = new BinaryWriter(request.GetRequestStream());

                requestStream.Write(entryBytes, 0, entryBytes.Length);
                uploadProgressBytes += entryBytes.Length;
                UpdateUploadProgress(uploadProgressBytes, uploadTotalBytes);

                // Write the file 4K at a time.  This doesn't load the whole file
                //   into RAM.
                byte[] fileBytes    = new byte[4096];
                using(FileStream fileStream = uploadFileInfo.OpenRead())
                {
                    int bytesRead;
                    // The file is streamed in 4 KB reads, so memory use does not grow with the
                    // size of the file.
                    while(0 < (bytesRead = fileStream.Read(fileBytes, 0, 4096)))
                    {
                        requestStream.Write(fileBytes, 0, bytesRead);
                        uploadProgressBytes += bytesRead;
                        UpdateUploadProgress(uploadProgressBytes, uploadTotalBytes);
                    }
                }

                requestStream.Write(boundaryFinal, 0, boundaryFinal.Length);
                uploadProgressBytes += boundaryFinal.Length;
                UpdateUploadProgress(uploadProgressBytes, uploadTotalBytes);

                requestStream.Flush();
                requestStream.Close();
                HttpWebResponse response = null;
                int statusCode = 0;

                CheckUserCanceledUpload();

                // Transition the status dialog when we're done posting.
                //   Note: This may not be proper Winform threading behavior.  We want to indicate that
                //     the upload is nearly complete, so that people think the app is not locked up.
                UploadStatusDlg.Invoke(new System.Windows.Forms.MethodInvoker(OnWaitForResponse));

                // The response is awaited only after the whole body has been written; the server
                // answers once it has received the full post.
                response = (HttpWebResponse)request.GetResponse();

                statusCode = (int)response.StatusCode;
                // Only 201 Created counts as success. Any other status code is reported with its
                // number.
                if(response.StatusCode != HttpStatusCode.Created)
                {
                    throw new ApplicationException(String.Format(LRZ("ytErrUploadCode"), (Int32)statusCode));
                }
                XmlDocument responseDoc  = ReadXmlResponse(response, "application/atom+xml");
                XmlNamespaceManager nsmgr= new XmlNamespaceManager(responseDoc.NameTable);
                nsmgr.AddNamespace("atom", AtomXmlns);
                XmlElement linkElt       = responseDoc.SelectSingleNode("//atom:entry/atom:link[@rel='alternate']", nsmgr) as XmlElement;
                if(null != linkElt)
                {
                    EditVideoUrl  = linkElt.GetAttribute("href");
                }

                // Once the file is uploaded, send the full metadata for the new video entry.
                //   http://code.google.com/apis/youtube/developers_guide_protocol_direct_uploading.html#Sending_file_information
                SendFileInfo(UpdateDataURL+new Uri(response.Headers[HttpResponseHeader.Location]).AbsolutePath);
            }
            catch(UserCanceledUploadException ex)
            {
                // User canceled, so no real error.
                UploadError  = ex;
                if(null != request)
                {
                    try
                    {
                        // Aborting the request ends any pending network wait so that the cancel
                        // takes effect at once.
                        request.Abort();
                    }
                    catch
                    {
                        // If this fails maybe everything was cancelled.
                    }
                }
            }
            catch(WebException webEx)
            {
                UploadError = CreateUploadError(webEx);
            }
            catch(Exception ex)
            {
                UploadError  = ex;
            }
            finally
            {
                if(null != requestStream)
                {
                    try
                    {
                        requestStream.Close();
                    }
                    catch
                    {
                        // If the user canceled the whole operation we may not have a valid stream.
                    }
                }
                // Clearing the args is what makes a later CloseUpload close the dialog directly
                // instead of setting a cancel flag.
                lock(this)
                {
                    UploadWorkArgs = null;
                }
            }
        }

        //
        // After uploading the video file our last step is sending the meta data.
        // http://code.google.com/apis/youtube/2.0/developers_guide_protocol_direct_uploading.html#Sending_file_information
        //
        private void SendFileInfo(string videoId)
        {
            HttpWebRequest request       = null;
            BinaryWriter    requestStream= null;

            try
            {
                CheckUserCanceledUpload();

                XmlDocument entryDoc     = CreateEntryDoc(true);
                byte[] entryBytes        = MakeEntryPart(entryDoc, null, false);

                long dataLength          = entryBytes.Length;

                // The argument is a full URL despite its name; it is built by the caller from
                // UpdateDataURL and the path of the new entry the upload's Location names.
                Uri uploadUri            = new Uri(videoId);
                request                  = (HttpWebRequest)WebRequest.Create(uploadUri);
                AddCommonRequestHeaderInfo(ref request, "PUT", dataLength, "application/atom+xml");

                requestStream            = new BinaryWriter(request.GetRequestStream());
                requestStream.Write(entryBytes, 0, entryBytes.Length);

                CheckUserCanceledUpload();
                requestStream.Flush();
                // No response is read after this PUT, so its failures surface only as exceptions
                // from the request stream writes.
                requestStream.Close();
            }
            catch(UserCanceledUploadException ex)
            {
                // User canceled, so no real error.
                UploadError  = ex;
                if(null != request)
                {
                    try
                    {
                        request.Abort();
                    }
                    catch
                    {
                        // If this fails maybe the whole operations was cancelled.
                    }
                }
            }
            catch(WebException webEx)
            {
                UploadError  = CreateUploadError(webEx);
            }
            catch(Exception ex)
            {
                UploadError   = ex;
            }
            finally
            {
                if(null != requestStream)
                {
                    try
                    {
                        requestStream.Close();
                    }
                    catch
                    {
                    }
                }
            }
        }

        //
        // Commom code for most uploads.
        //http://code.google.com/apis/youtube/developers_guide_protocol_direct_uploading.html#Sending_file_information
        //
        private void AddCommonRequestHeaderInfo(ref HttpWebRequest request, string command, long contentLength, string contentType)
        {
            // Instead of our specified 2 hour timeout, let's just use an infinite timeout.
            //   This was causing timeout issues based on the average speed of the video upload to
            //   YouTube - which has seemed to vary significantly, with spurious error messages.
            request.Timeout          = Timeout.Infinite;

            // The authorization header carries the token from the most recent login.
            request.Headers.Add(String.Format("Authorization: GoogleLogin auth={0}", AuthenticationToken));
            request.Headers.Add(String.Format("X-GData-Client: {0}", GoogleClientID));
            request.Headers.Add(String.Format("X-GData-Key: key={0}", GoogleDeveloperKey));
            request.KeepAlive        = false;
            request.Timeout          = Timeout.Infinite;
            request.Method           = command;
            request.ContentType      = contentType;
            request.ContentLength    = contentLength;
            request.AllowWriteStreamBuffering = false;
        }

        //
        // Concatenate the entry and if requested also the file metadata headers and bodies.
        //
        private byte[] MakeEntryPart(XmlDocument entryDoc, FileInfo fileInfo, bool isMultipart)
        {
            MemoryStream headerStream = new MemoryStream();

            // Disposing the StreamWriter also closes headerStream, but MemoryStream.ToArray still
            // works on a closed stream, so the bytes are read after the using block.
            using(StreamWriter headerWriter = new StreamWriter(headerStream, Encoding.ASCII))
            {
                if(isMultipart)
                {
                    // 1st mime part is atom+xml format.
                    headerWriter.WriteLine("--{0}", MultipartBoundary);
                    headerWriter.WriteLine("Content-Type: application/atom+xml; charset=UTF-8");
                    headerWriter.WriteLine();
                    // The writer must be flushed before the XML is written straight into
                    // headerStream; otherwise the buffered boundary text would land after the XML
                    // and the declaration would not come first in the part.
                    headerWriter.Flush(); // VRAPP-5477:  This is where the XML declaration was lost.
                }

                // SaveEntryToStream writes to the underlying MemoryStream, not through
                // headerWriter, so the two must never hold unflushed data at the same time.
                SaveEntryToStream(entryDoc, headerStream);

                if(isMultipart)
                {
                    string mimeName    = MimeTypeForFile(fileInfo);

                    // 2nd mime part is media file.
                    headerWriter.WriteLine();
                    headerWriter.WriteLine("--{0}", MultipartBoundary);
                    headerWriter.WriteLine("Content-Type: {0}", mimeName);
                    headerWriter.WriteLine("Content-Transfer-Encoding: binary");
                    headerWriter.WriteLine();
                    headerWriter.Flush();
                }
            }
            return headerStream.ToArray();
        }

        private string MimeTypeForFile(FileInfo fileInfo)
        {
            // The extension is compared in lower case. Any extension other than those listed
            // throws, which aborts the upload.
            switch(Path.GetExtension(fileInfo.Name).ToLower())
            {
            case ".avi":
                return "video/avi";

            case ".mpg":
                return "video/mpeg";

            case ".mp4":
                return "video/mp4";

            case ".txt":
                return "text/plain";
            }

            throw new ApplicationException("Unknown file type.");
        }

        private void SaveEntryToStream(XmlDocument doc, Stream stream)
        {
            XmlWriterSettings xmlSettings  = new XmlWriterSettings();
            // CloseOutput is false so that disposing the XmlWriter leaves the shared MemoryStream
            // open for the trailing multipart headers.
            xmlSettings.CloseOutput        = false;
            xmlSettings.Encoding           = Encoding.UTF8;
            xmlSettings.Indent             = true;
            xmlSettings.IndentChars        = "  ";

            using(XmlWriter xmlWriter = XmlWriter.Create(stream, xmlSettings))
            {
                doc.Save(xmlWriter);
                xmlWriter.Flush();
            }
        }

        //
        // Closed mime information for the entry and file metadata.
        //
        private byte[] MakeFinalPart()
        {
            MemoryStream headerStream  = new MemoryStream();

            using(StreamWriter headerWriter = new StreamWriter(headerStream, Encoding.ASCII))
            {
                headerWriter.WriteLine();
                // A closing boundary is the boundary followed by "--". No line break is written
                // after it, and the byte count of this part is part of the Content-Length total.
                headerWriter.Write("--{0}--", MultipartBoundary);
                headerWriter.Flush();
            }
            return headerStream.ToArray();
        }

        private void UpdateUploadProgress(long progressBytes, long totalBytes)
        {
            // The finer grain of progress updates gives a more responsive Cancel,
            //   though the changes in status output may be too fast.
            // BUGBUG:  This slows down in large uploads but still allows for fine-tuned control.
            CheckUserCanceledUpload();

            // UploadWorker may already have been cleared by CleanUpUpload, so it is checked before
            // progress is set.
            if(null != UploadWorker)
            {
                UploadWorker.Progress = progressBytes;
            }
        }

        private void UpdateUploadStatus(object sender, EventArgs args)
        {
            // Timing updates stop once the dialog shows the response wait or completion, so the
            // marquee and final text are not overwritten.
            if(null != UploadStatusDlg && !UploadStatusDlg.IsWaitingForResponse && !UploadStatusDlg.IsWorkComplete)
            {
                int percentComplete       = UploadWorker.PercentComplete;
                TimeSpan timeGone;
                TimeSpan timeLeft;
                // At 0% there is no rate yet, so both times show zero instead of dividing by zero.
                if(0 < percentComplete)
                {
                    timeGone          = DateTime.Now - UploadStartTime;
                    // The remaining time is found by scaling the elapsed time per percent to the
                    // percent still to go. For example, 60 s elapsed at 25% gives 60/25*75 = 180 s
                    // left.
                    double timePercent= (double)timeGone.Ticks / percentComplete;
                    long timeMore     = (long)(timePercent * (100 - percentComplete));
                    timeLeft          = TimeSpan.FromTicks(timeMore);
                }
                else
                {
                    timeGone          = TimeSpan.FromTicks(0);
                    timeLeft          = TimeSpan.FromTicks(0);
                }

                string hmsFormat  = LRZ("fmtHHMMSS");
                UploadStatusDlg.ProgressLabel.Text       = UploadWorker.ProgressText;
                // PercentComplete comes from the worker's Progress against ProgressMin and
                // ProgressMax, which are set in bytes.
                UploadStatusDlg.ProgressBar.Value        = percentComplete;
                UploadStatusDlg.TimeLeftLabel.Text       = String.Format(hmsFormat, timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
                UploadStatusDlg.TimeGoneLabel.Text       = String.Format(hmsFormat, timeGone.Hours, timeGone.Minutes, timeGone.Seconds);
            }
        }

        private void OnWaitForResponse()
        {
            string status  = LRZ("ytProgWaitingForResponse");
            UploadWorker.ProgressText  = status;
            if(null != UploadStatusDlg)
            {
                UploadStatusDlg.IsWaitingForResponse    = true;
                UploadStatusDlg.ProgressLabel.Text      = status;
                UploadStatusDlg.ProgressBar.Style       = ProgressBarStyle.Marquee;
            }
        }

        private void CompleteUploadWork(object sender, ProgressEventArgs args)
        {
            if (null != UploadStatusDlg)
            {
                UploadStatusDlg.IsWorkComplete = true;
            }

            // UploadError is written only by the worker and is read here after the work has
            // completed.
            if (null != UploadError)
            {
                //
                // We canceled the operation.
                //
                if (UploadError is UserCanceledUploadException)
                {
                    CleanUpUpload(false);
                }
                else
                {
                    //
                    // Otherwise we failed to upload.
                    //
                    YouTubeErrorDialog errDlg = new YouTubeErrorDialog();
                    errDlg.Text = LRZ("ytCaptionUploadError");
                    errDlg.ErrorMessage = String.Format(LRZ("ytMsgFailUpload"), UploadError.Message);
                    errDlg.CancelButton = errDlg.AddButton(LRZ("btnCancel"), DialogResult.Cancel, false);
                    errDlg.AcceptButton = errDlg.AddButton(LRZ("btnSave"), DialogResult.OK, true);
                    errDlg.AddButton(LRZ("btnRetry"), DialogResult.Retry, false);

                    DialogResult result = errDlg.ShowDialog(myVegas.MainWindow);

                    if (DialogResult.Retry == result)
                    {
                        // Clean up almost everything - get it to go through next time...
                        CleanUpUpload(true);
                        StartUpload();
                    }
                    else if (DialogResult.OK == result)
                    {
                        SaveUploadFile();
                        CleanUpUpload(false);
                    }
                    else
                    {
                        CleanUpUpload(false);
                    }
                }
            }
            else
            {
                //
                // On successful completion try to update the status dialog to show the
                //   user that they are now done.
                //
                try
                {
                    if (null != UploadStatusDlg)
                    {
                        UploadStatusDlg.ProgressLabel.Text = LRZ("ytProgUploadComplete");
                        UploadStatusDlg.ProgressBar.Style = ProgressBarStyle.Continuous;
                        UploadStatusDlg.ProgressBar.Value = 100;
                        UploadStatusDlg.CloseButton.Text = LRZ("btnClose");
                        if (null != EditVideoUrl)
                        {
                            UploadStatusDlg.EditButton.Enabled = true;
                            UploadStatusDlg.EditButton.Focus();
                        }
                        // This blocks until the user closes the status dialog. Cleanup in the
                        // finally block happens only after that.
                        UploadWorker.WaitForStatusDialog();
                    }
                }
                finally
                {
                    CleanUpUpload(false);
                }
            }
        }

        private Exception CreateUploadError(WebException webErr)
        {
            try
            {
                HttpWebResponse response = (HttpWebResponse)webErr.Response;
                XmlDocument doc = ReadXmlResponse(response, "text/xml");
                XmlElement domainElt = doc.SelectSingleNode("//errors/error/domain") as XmlElement;
                XmlElement codeElt = doc.SelectSingleNode("//errors/error/code") as XmlElement;
                if (null != domainElt && null != codeElt)
                {
                    // Upload errors are looked up as resources named "ytErr:" followed by the
                    // domain and code. With no match, the original exception is returned.
                    string errStringTag = String.Format("ytErr:{0}:{1}", domainElt.InnerText, codeElt.InnerText);
                    string errString = PublishModule.TheResourceManager.GetString(errStringTag, PublishModule.TheCultureInfo);
                    if (!String.IsNullOrEmpty(errString))
                    {
                        return new ApplicationException(errString);
                    }
                }
            }
            catch(Exception)
            {
            }

            // Otherwise, return the original exception.
            return webErr;
        }

        private void SaveUploadFile()
        {
            try
            {
                string dlgTitle = LRZ("ytCaptionSaveAs");
                string defFilter = null;
                string inFilename = null;
                int outFilter = 0;

                // Let's set up a sensible filter.
                string ext = Path.GetExtension(UploadFile);
                if(!String.IsNullOrEmpty(ext))
                {
                    defFilter = String.Format(LRZ("ytSaveAsFltrVideoFiles"), ext, ext);
                    defFilter = myVegas.FixupFileUtilityFilterString(defFilter);
                    inFilename = String.Format(LRZ("ytSaveAsDefaultFilename"), ext);
                }

                string outFilename = null;
                myVegas.FileUtilities.CreateFileDlg(myVegas.MainWindow.Handle, dlgTitle, defFilter, inFilename, ref outFilename, ref outFilter);
                if(null == outFilename)
                {
                    return;
                }
                // Choosing the same path as the rendered file leaves it in place; a move onto
                // itself would otherwise fail after the delete above.
                if(outFilename.Equals(UploadFile))
                {
                    return;
                }
                // Deleting first is needed because File.Move does not overwrite an existing
                // target.
                if(File.Exists(outFilename))
                {
                    File.Delete(outFilename);
                }
                // The file is moved rather than copied, so UploadFile no longer exists at its old
                // path afterwards. If the move fails, the error is shown and the file stays where
                // it was.
                File.Move(UploadFile, outFilename);
            }
            catch(Exception ex)
            {
                myVegas.ShowError(LRZ("ytErrFailSave"), ex.ToString());
            }
        }
        
        private void CleanUpUpload(bool isRestart)
        {
            // The rendered file is deleted only on a final cleanup, when KeepUploadFiles is off.
            // With the default of true it is always kept.
            if(!isRestart && !KeepUploadFiles && null != UploadFile)
            {
                try
                {
                    if(File.Exists(UploadFile))
                    {
                        File.Delete(UploadFile);
                    }
                }
                catch
                {
                }
                finally
                {
                    // UploadFile is cleared even if the delete failed, so a later cleanup never
                    // tries the same path again.
                    UploadFile = null; // cleaned up or not, it's going away.
                }
            }

            UploadStatusDlg   = null;
            UploadWorker     = null;
            UploadError      = null;
        }

        //
        // Manipulate the fields based on what the user wants to do with the dialogs
        //
        public void EditUpload(object sender, EventArgs args)
        {
            try
            {
                //
                // They may have closed the dialog and terminated the operation.
                //
                if (!String.IsNullOrEmpty(EditVideoUrl))
                {
                    Process.Start(EditVideoUrl);
                }
            }
            catch(Exception)
            {
            }
            finally
            {
                // This operation is over, so let's close down.
                CloseUpload(sender, args);
            }
        }

        public void CloseUpload(object sender, EventArgs args)
        {
            lock(this)
            {
                // If we are in the work exception state then let that handle this too.
                if(null != UploadWorkArgs)
                {
                    UploadWorkArgs.Cancel  = true;
                    return;
                }
            }

            // If this fails to close out the status dialog, nothing else to do about it.
            if(null != UploadStatusDlg)
            {
                UploadStatusDlg.Close();
            }
        }

        //
        // Create the entry document for upload.
        //
        private XmlDocument CreateEntryDoc(bool allInfo)
        {
            XmlDocument doc = new XmlDocument();

            // The Atom namespace is the default namespace of the entry; the media and yt prefixes
            // are declared on the root.
            XmlElement rootElement = doc.CreateElement(null, "entry", AtomXmlns);
            doc.AppendChild(rootElement);
            rootElement.SetAttribute("xmlns:media", MediaXmlns);
            rootElement.SetAttribute("xmlns:yt", YouTubeXmlns);

            XmlElement groupElt = doc.CreateElement("media", "group", MediaXmlns);
            rootElement.AppendChild(groupElt);

            XmlElement titleElt = doc.CreateElement("media", "title", MediaXmlns);
            groupElt.AppendChild(titleElt);
            titleElt.SetAttribute("type", "plain");
            titleElt.InnerText = VideoTitle;

            XmlElement descrElt = doc.CreateElement("media", "description", MediaXmlns);
            groupElt.AppendChild(descrElt);
            descrElt.SetAttribute("type", "plain");
            descrElt.InnerText = VideoDescription;

            if(null != VideoCategory)
            {
                XmlElement catElt = doc.CreateElement("media", "category", MediaXmlns);
                groupElt.AppendChild(catElt);
                catElt.SetAttribute("scheme", "http://gdata.youtube.com/schemas/2007/categories.cat");
                catElt.InnerText = VideoCategory.Term;
            }

            //
            // The developer tag, keywords and privacy are only sent with the
            //   full metadata, after the upload.
            //
            if(allInfo)
            {
                if(!String.IsNullOrEmpty(ProductIDTag))
                {
                    XmlElement scheElt = doc.CreateElement("media", "category", MediaXmlns);
                    groupElt.AppendChild(scheElt);
                    scheElt.SetAttribute("scheme", DeveloperTagScheme);
                    scheElt.InnerText = ProductIDTag;
                }
                
                XmlElement keysElt = doc.CreateElement("media", "keywords", MediaXmlns);
                groupElt.AppendChild(keysElt);
                StringBuilder keywordTags = CleanKeywords(VideoKeywords);
                // 3D projects get an extra keyword of the form yt3d:enable=LR, or RL when the eyes
                // are swapped.
                if(ProjectIs3D())
                {
                    if(ProjectS3DSwapped)
                    {
                        AddS3DTag(keywordTags, "yt3d:enable", "RL");
                    }
                    else
                    {
                        AddS3DTag(keywordTags, "yt3d:enable", "LR");
                    }
                }
                keysElt.InnerText = keywordTags.ToString();

                if(VideoPrivate)
                {
                    XmlElement privElt= doc.CreateElement("yt", "private", YouTubeXmlns);
                    groupElt.AppendChild(privElt);
                }
            }
            else
            {
                XmlElement incpElt = doc.CreateElement("yt", "incomplete", YouTubeXmlns);
                groupElt.AppendChild(incpElt);
            }

            
            return doc;
        }

        internal StringBuilder CleanKeywords(string keywords)
        {
            StringBuilder keys  = new StringBuilder();

            if(!String.IsNullOrEmpty(keywords))
            {
                // Commas, line breaks, tabs and angle brackets all separate keywords. Empty pieces
                // are dropped and the rest are joined with single commas. For example, " a
                // ,\r\nb,,<c>" gives "a,b,c".
                string[] tokens = keywords.Split(",\r\n\t<>".ToCharArray());
                if(0 < tokens.Length)
                {
                    bool hadFirst = false;
                    foreach(string tok in tokens)
                    {
                        string trimTok = tok.Trim();
                        if(!String.IsNullOrEmpty(trimTok))
                        {
                            if(hadFirst)
                            {
                                keys.Append(',');
                            }
                            keys.Append(trimTok);
                            hadFirst = true;
                        }
                    }
                }
            }
            return keys;
        }

        private void AddS3DTag(StringBuilder tags, string key, object val)
        {
            // The tag is preceded by a comma only when other keywords already exist.
            if(0 < tags.Length)
            {
                tags.Append(",");
            }
            tags.Append(key);
            tags.Append("=");
            tags.Append(val);
        }

        internal bool HasLoopRegion()
        {
            // A loop region counts only when its length is greater than zero.
            return (0 < myVegas.Transport.LoopRegionLength.Nanos);
        }

        private Timecode GetRenderLength(bool loopRegionOnly)
        {
            if(loopRegionOnly)
            {
                return myVegas.Transport.LoopRegionLength;
            }
            else
            {
                return myVegas.Project.Length;
            }
        }

        //
        // We want to be within the 2GB limit for YouTube.  This is
        //   not published on the web-site but is mentioned in some
        //   of their documentation.  Bit-rate is not as significant
        //   as the total size of the file as a general guideline.
        // So the typical YouTube formula of: bit-rate * duration
        //   must be modified to include the increased content of the
        //   audio, in addition to the basic video bit-rate.
        // Note: bitrate = bits / second (mega bitrate = mega bits per second) 
        //
        private double EstimateUploadMB(Timecode renderLength, int videoQuality)
        {
            //
            // We could check for MB overruns and optimistically try - to test
            //   Google's upload threshold.  But instead we'll just warn users.
            //
            try
            {
                RenderTemplate template  = FindRenderTemplate(videoQuality);

                // A missing template also gives 0. The same applies to any exception during
                // estimation.
                if (null == template)
                {
                    //
                    // We shouldn't get this far unless they have unloaded the template.
                    //
                    return 0;
                }

                double videoBitRate      = template.VideoDataRate;
                // A template with no positive video data rate gives an estimate of 0, which always
                // passes the size check.
                if(0.0 >= videoBitRate)
                {
                    // We return this only in case they have some sort of customized template that
                    //   doesn't include Mpeg4 video settings.
                    return 0;
                }

                // I have no way of knowing if the rest is in the VideoDataRate.
                videoBitRate             += 16000; // allowance for the audio stream.

                double mediaBitRate      = videoBitRate / 1000000.0;
                return (mediaBitRate*(renderLength.Nanos * 0.0000001));
            }
            catch
            {
            }
            return 0;
        }

        private double EstimateUploadMB()
        {
            return EstimateUploadMB(GetRenderLength(this.LoopRegionOnly), this.VideoQuality);
        }

        private bool ShouldUseWS()
        {
            // Heights of 720 and above always count as widescreen, whatever the pixel aspect.
            if(720 <= myVegas.Project.Video.Height)
            {
                // It's an HDTV resolution and could have pixel aspect ratio corrections
                //   (like DV) along the way, easier to just classify by height.
                return true;
            }
            else // SD
            {
                // The display aspect is the width times the pixel aspect, divided by the height.
                // For example, 720x480 with pixel aspect 0.9091 gives about 1.364, which is nearer
                // 4:3. With pixel aspect 1.2121 it gives about 1.818, which is nearer 16:9.
                double ratio = ((myVegas.Project.Video.Width*myVegas.Project.Video.PixelAspectRatio)/myVegas.Project.Video.Height);
                double widescreenDistance = Math.Abs(16.0/9.0 - ratio);
                double normalscreenDistance = Math.Abs(4.0/3.0 - ratio);
                // A ratio exactly halfway between 4:3 and 16:9 counts as widescreen.
                return (widescreenDistance <= normalscreenDistance);
            }
        }

        public void HandleUploadSizeDirty(Object sender, EventArgs args)
        {
            if(null != UploadDialog)
            {
                Int32 vidQual = 0;
                if(UploadDialog.BetterQualityButton.Checked)
                {
                    vidQual = 1;
                }

                // The estimate follows the dialog's current choices, not the saved preferences.
                Timecode uploadTimecode = GetRenderLength(UploadDialog.LoopRegionOnlyButton.Checked);
                double estUploadMB      = EstimateUploadMB(uploadTimecode, vidQual);

                // Show users their duration and estimated upload size.
                UploadDialog.UploadSizeLabel.Text = String.Format(LRZ("ytUploadSizeEstimate"), uploadTimecode, estUploadMB);
            }
        }

        //
        // This sends the user to the YouTube home page.
        //
        public void HandleLogoClick(object sender, EventArgs args)
        {
            try
            {
                //
                // Handle in the browser.
                //
                Process.Start(LRZ("ytHomePageURL"));
            }
            catch(Exception)
            {
            }
        }

        public void HandleTermsLinkClick(object sender, LinkLabelLinkClickedEventArgs args)
        {
            try
            {
                Process.Start(LRZ("ytTermsURL"));
            }
            catch(Exception)
            {
            }
        }

        public bool ProjectIs3D()
        {
            switch(ProjectS3DMode)
            {
            case Stereo3DOutputMode.Off:
            case Stereo3DOutputMode.LeftOnly:
            case Stereo3DOutputMode.RightOnly:
                return false;

            default:
                return true;
            }
        }

        //
        // The developer tag identifies the product that uploaded the video.
        // http://code.google.com/apis/youtube/2.0/developers_guide_protocol_developer_tags.html#Developer_Tags
        //
        private void LoadDeveloperTags()
        {
            // The tag is built once from the host's product id and reused by later invocations.
            if(String.IsNullOrEmpty(ProductIDTag))
            {
                uint productID = 0;
                Vegas.COM.GetProductID(ref productID);
                ProductIDTag = String.Format("ProductID_{0}", productID);
            }
        }

        //
        //  Check to see if the user is ready to continue
        //    - We need a project with some media contents
        //
        private void CheckProjectState()
        {
            // A project of zero length stops the command before the dialog is shown.
            if(0 >= myVegas.Project.Length.Nanos)
            {
                throw new ApplicationException(LRZ("errNoProjectMedia"));
            }
            ProjectIsWidescreen   = ShouldUseWS();
            ProjectS3DMode        = myVegas.Project.Video.Stereo3DMode;
            // The swap flag is read for side-by-side half mode, because that mode is forced for 3D
            // renders.
            ProjectS3DSwapped     = myVegas.Project.Video.GetStereo3DSwap(Stereo3DOutputMode.SideBySideHalf);
        }

        //
        // Common XML response document check before we attempt to create a document for the entry, etc.
        //
        private XmlDocument ReadXmlResponse(HttpWebResponse response, string expectedContentType)
        {
            string responseType    = response.ContentType.ToLower();
            // The content type is matched as a lower-case substring, so values with a charset
            // suffix still match.
            if(!responseType.Contains(expectedContentType))
            {
                throw new ApplicationException(LRZ("errUnexpectedResponseContentType"));
            }
            XmlDocument document     = new XmlDocument();
            // A null resolver stops external entities and DTDs in the server response from being
            // fetched.
            document.XmlResolver     = null;
            using(Stream dataStream = response.GetResponseStream())
            {
                document.Load(dataStream);
            }
            return document;
        }

        //
        // Store User Preferences.  For security reasons, don't store the password.
        //
        private void LoadPrefs()
        {
            // Preferences are read only once per command object; later invocations keep the values
            // already in memory.
            if(myPrefs != null)
            {
                return; // Once is enough.
            }
            Vegas.COM.GetSpecialPrefsPath(SpecialPrefsPathID.YouTubeUserPrefs, out myPrefsPath);
            // With no stored path, a new one is registered and any existing file at it is deleted.
            // Defaults are used for this session.
            if(String.IsNullOrEmpty(myPrefsPath))
            {
                // If we didn't get a path the first time, it's ok to set new one,
                //   and use that for now on and from now on.
                string appFolder      = myVegas.GetApplicationDataPath(Environment.SpecialFolder.ApplicationData);
                myPrefsPath           = Path.Combine(appFolder, PrefsFileName);
                Vegas.COM.SetSpecialPrefsPath(SpecialPrefsPathID.YouTubeUserPrefs, myPrefsPath);

                // Now let's be very brave and try to delete the contents of the file in
                //   case something is stored there, that probably shouldn't be.
                try
                {
                    if(File.Exists(myPrefsPath))
                    {
                        File.Delete(myPrefsPath);
                    }
                }
                catch
                {
                }
                return;
            }
            else if(!File.Exists(myPrefsPath))
            {
                // A registered path with no file yet leaves all preferences at their defaults.
                return; // Nothing saved yet.
            }
            else
            {
                myPrefs = new XmlDocument();
                try
                {
                    myPrefs.Load(myPrefsPath);
                    XmlElement rootElt = myPrefs.DocumentElement;
                    GetPrefValue(rootElt, "Username", ref Username);
                    GetPrefValue(rootElt, "VideoQuality", ref VideoQuality);
                    GetPrefValue(rootElt, "VideoPrivate", ref VideoPrivate);
                    GetPrefValue(rootElt, "LoopRegionOnly", ref LoopRegionOnly);
                }
                catch(Exception)
                {
                    // If this fails, we are OK because we have sensible defaults.
                }
            }
        }

        private void SavePrefs()
        {
            // The file is rewritten completely, not merged, and only when a preference has
            // changed.
            if (!ShouldSavePrefs)
            {
                return;
            }

            try
            {
                myPrefs = new XmlDocument();
                XmlElement rootElt = myPrefs.CreateElement("prefs");
                myPrefs.AppendChild(rootElt);
                AddPrefValue(rootElt, "Username", Username);
                AddPrefValue(rootElt, "VideoQuality", VideoQuality.ToString());
                AddPrefValue(rootElt, "VideoPrivate", VideoPrivate.ToString());
                AddPrefValue(rootElt, "LoopRegionOnly", LoopRegionOnly.ToString());
                myPrefs.Save(myPrefsPath);
            }
            catch(Exception ex)
            {
                // For now, just toss this out there - the users can't do anything about it.
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }

        private void GetPrefValue(XmlElement root, string eltName, ref string value)
        {
            // A missing or empty element leaves the caller's default unchanged.
            XmlElement elt = root[eltName];
            if(elt != null)
            {
                string eltValue = elt.InnerText;
                if(!String.IsNullOrEmpty(eltValue))
                {
                    value = eltValue;
                }
            }
        }

        private void GetPrefValue(XmlElement root, string eltName, ref int value)
        {
            XmlElement elt = root[eltName];
            if(elt != null)
            {
                string eltValue = elt.InnerText;
                if(!String.IsNullOrEmpty(eltValue))
                {
                    try
                    {
                        // A value that does not parse also leaves the default unchanged.
                        value = Int32.Parse(eltValue);
                    }
                    catch
                    {
                        // invalid - leave default.
                    }
                }
            }
        }

        private void GetPrefValue(XmlElement root, string eltName, ref bool value)
        {
            XmlElement elt = root[eltName];
            if(elt != null)
            {
                string eltValue = elt.InnerText;
                if(!String.IsNullOrEmpty(eltValue))
                {
                    try
                    {
                        value = Boolean.Parse(eltValue);
                    }
                    catch
                    {
                        // invalid - leave default.
                    }
                }
            }
        }

        private void GetPrefValue(XmlElement root, string eltName, ref MediaCategory value)
        {
            XmlElement elt = root[eltName];
            if(elt != null)
            {
                string eltValue = elt.InnerText;
                if(!String.IsNullOrEmpty(eltValue))
                {
                    // Make sure the list that we have loaded has this value, and set it only then.
                    foreach(MediaCategory cat in MediaCategories)
                    {
                        // There is no break here, so if several categories share the term, the
                        // last match wins.
                        if(cat.Term == eltValue)
                        {
                            value = cat;
                        }
                    }
                }
            }
        }

        // Consistent naming control for the different variables we want to keep.
        private XmlElement AddPrefValue(XmlElement root, string eltName, string value)
        {
            XmlElement elt = root.OwnerDocument.CreateElement(eltName);
            elt.InnerText = value;
            root.AppendChild(elt);
            return elt;
        }

        private void LoadFields()
        {
            Dictionary<string, string> fieldValues  = null;

            try
            {
                // Missing or unreadable project data gives an empty dictionary, so every field
                // falls back to its default.
                fieldValues = myVegas.Project.CustomData.GetObject(GuidProjectFields) as Dictionary<string, string>;
            }
            catch(Exception)
            {
            }

            if(null == fieldValues)
            {
                fieldValues  = new Dictionary<string, string>();
            }

            VideoTitle           = String.Empty;
            // TryGetValue sets VideoTitle to null on a miss, so each fallback below tests for null
            // or empty.
            fieldValues.TryGetValue("VideoTitle", out VideoTitle);
            if(String.IsNullOrEmpty(VideoTitle))
            {
                // The order of preference is: the saved field, then the project summary title,
                // then the project file name, then empty.
                VideoTitle       = myVegas.Project.Summary.Title;
            }
            if(String.IsNullOrEmpty(VideoTitle) && !myVegas.Project.IsUntitled)
            {
                VideoTitle       = Path.GetFileNameWithoutExtension(myVegas.Project.FilePath);
            }
            if(String.IsNullOrEmpty(VideoTitle))
            {
                VideoTitle       = String.Empty;
            }
            // Titles are cut to MediaTitleMaxLength characters; for example, a 75-character
            // project name keeps its first 60.
            if(MediaTitleMaxLength < VideoTitle.Length)
            {
                VideoTitle       = VideoTitle.Substring(0, MediaTitleMaxLength);
            }

            VideoDescription     = String.Empty;
            fieldValues.TryGetValue("VideoDescription", out VideoDescription);
            if(String.IsNullOrEmpty(VideoDescription))
            {
                VideoDescription = myVegas.Project.Summary.Comments;
            }
            if(String.IsNullOrEmpty(VideoDescription))
            {
                VideoDescription = String.Empty;
            }
            // The description is cut to MediaDescriptionMaxLength characters in the same way.
            if(MediaDescriptionMaxLength < VideoDescription.Length)
            {
                VideoDescription = VideoDescription.Substring(0, MediaDescriptionMaxLength);
            }

            VideoCategory        = null; // just default this to null, we'll live with it.
            string videoCatString = null;
            fieldValues.TryGetValue("VideoCategory", out videoCatString);

            // A saved category is used only if it still appears in the loaded category list;
            // otherwise the category stays null.
            if(!String.IsNullOrEmpty(videoCatString))
            {
                // The category we saved should match a YouTube category from the XML file.
                foreach(MediaCategory cat in MediaCategories)
                {
                    if(cat.Term == videoCatString)
                    {
                        VideoCategory = cat;
                        break;
                    }
                }
            }

            VideoKeywords       = String.Empty;
            fieldValues.TryGetValue("VideoKeywords", out VideoKeywords);
            if(String.IsNullOrEmpty(VideoKeywords))
            {
                VideoKeywords = String.Empty;
            }
        }

        private void SaveFields()
        {
            if(!ShouldSaveFields)
            {
                return;
            }

            Dictionary<string, string> fieldValues   = new Dictionary<string, string>();
            fieldValues["VideoTitle"]                = VideoTitle;
            fieldValues["VideoDescription"]          = VideoDescription;
            
            // With no category selected, the key is left out and LoadFields restores null.
            if(null != VideoCategory)
            {
                fieldValues["VideoCategory"]         = VideoCategory.Term;
            }

            fieldValues["VideoKeywords"]             = VideoKeywords;

            using(new UndoBlock(myVegas.Project, LRZ("ytUndoCmdName")))
            {
                myVegas.Project.CustomData.SetObject(GuidProjectFields, fieldValues);
            }
        }

        //
        // System UrlEncode doesn't encode: / : ; = ? ,  and some others.
        // But we really do want to encode those exact characters.
        // Otherwise the intent of the string can get lost in translation.
        //
        public static string UrlEncode(string content)
        {
            StringBuilder outstr = new StringBuilder();
            // A null argument throws here. Username and Password start as empty strings and are
            // set only from text boxes.
            foreach (char c in content)
            {
                switch (c)
                {
                case '$':
                case '&':
                case '+':
                case ',':
                case '/':
                case ':':
                case ';':
                case '=':
                case '?':
                case '@':
                    // The reserved characters are percent-escaped as hex. For example, '@' becomes
                    // "%40" and '&' becomes "%26", so an address or password cannot split the form
                    // fields.
                    outstr.Append(Uri.HexEscape(c));
                    break;

                default:
                    outstr.Append(c);
                    break;
                }
            }
            return outstr.ToString();
        }
        
        //
        // Worker operation to load the mediaRSS categories from YouTube.
        //
        private void LoadCategories()
        {
            LoadCategoriesError                 = null;
            ProgressWorker categoriesWorker      = new ProgressWorker();
            categoriesWorker.ProgressText       = LRZ("ytProgLoadCategories");
            categoriesWorker.BlockUserInput     = true;
            categoriesWorker.SerializeWork      = true;
            categoriesWorker.DoWork             += new ProgressEventHandler(DoLoadCategoriesWork);
            categoriesWorker.CompleteWork       += new ProgressEventHandler(CompleteLoadCategoriesWork);
            myVegas.QueueProgressWorker(categoriesWorker);
        }
        
        //
        // Use the web client object to retrieve the categories, because it is a little easier to put
        //   up a progress bar for an async web request, which we would have to poll for synchronously.
        //
        private void DoLoadCategoriesWork(Object sender, ProgressEventArgs args)
        {
            try
            {
                ProgressWorker worker = (ProgressWorker)sender;

                AutoResetEvent resetEvent   = new AutoResetEvent(false);
                WebClient webClient   = new WebClient();
                Uri categoriesUri     = new Uri(new Uri(SiteURL), LRZ("ytMediaCategoryScheme"));
                webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(CompleteReadCategories);
                webClient.OpenReadAsync(categoriesUri, resetEvent);

                // The worker polls every 250 ms so that a cancel can stop the download. The event
                // is set by CompleteReadCategories in every outcome.
                while(!resetEvent.WaitOne(250, false))
                {
                    if(worker.Canceled)
                    {
                        webClient.CancelAsync();
                        args.Cancel              = true;
                    }
                }
            }
            catch(Exception load)
            {
                // We failed with some kind of problem that prevents us from loading the categories...
                LoadCategoriesError = load;
            }
        }
        
        //
        // Read the downloaded categories stream into an XML document and parse out
        //   the categories into our internal category (of the appropriate extensible
        //   URI and type in case YouTube changes it in the future) and label.
        //
        private void CompleteReadCategories(Object sender, OpenReadCompletedEventArgs args)
        {
            try
            {
                //
                // If a load is running after a cancel, there could be some exceptions.
                //
                try
                {
                    if(args.Cancelled)
                    {
                        // Nothing to load when canceled.
                    }
                    else if(null != args.Error)
                    {
                        throw args.Error;
                    }
                    else using(Stream result = args.Result)
                    {
                        XmlDocument doc  = new XmlDocument();
                        doc.XmlResolver  = null;
                        doc.Load(result);

                        //
                        // We could check that our namespaces are the same and attempt to map them, provided that YouTube
                        //   changes their namespaces.  But we won't bother for now.  If we changed the format of the
                        //   dictionary for retaining the video meta-data, then we should also be looking at the namespaces.
                        //
                        LoadCategories(doc);
                    }
                }
                catch(Exception load)
                {
                    // We failed with some kind of problem that prevents us from loading the categories...
                    LoadCategoriesError = load;
                }
            }
            finally
            {
                // The wait handle travels as the user state of the async read. Setting it in
                // finally always releases the polling loop.
                EventWaitHandle ewh  = args.UserState as EventWaitHandle;
                if(null != ewh)
                {
                    ewh.Set();
                }
            }
        }

        //
        // Even if we fail to download the categories, we should use a predefined copy of them.
        //
        private void CompleteLoadCategoriesWork(Object sender, ProgressEventArgs args)
        {
            try
            {
                ProgressWorker worker  = (ProgressWorker)sender;
                // When the download failed or was cancelled, the built-in category list is used,
                // so MediaCategories is filled before the command runs again.
                if(null != LoadCategoriesError || worker.Canceled)
                {
                    Assembly assembly   = Assembly.GetExecutingAssembly();
                    using(Stream result = assembly.GetManifestResourceStream(MediaCategoriesREZ))
                    {
                        XmlDocument doc  = new XmlDocument();
                        doc.Load(result);
                        LoadCategories(doc);
                    }
                }
                // The command re-enters with categories loaded. If the built-in list also fails,
                // the exception is shown and the command does not re-enter.
                NextCommandState();
            }
            catch(Exception res)
            {
                myVegas.ShowError(LRZ("errUnexpected"), res.ToString());
            }
        }

        private void LoadCategories(XmlDocument doc)
        {
            //
            // We make a dictionary to always ensure that our internal list does not contain
            //   duplicate category entries - only the first of any exists - in the hash.
            //
            Dictionary<string, MediaCategory> hash  = new Dictionary<string, MediaCategory>();
            List<MediaCategory> categories       = new List<MediaCategory>();

            XmlNamespaceManager nsmgr            = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("app", AppXmlns);
            nsmgr.AddNamespace("atom", AtomXmlns);
            nsmgr.AddNamespace("yt",  YouTubeXmlns);
            foreach(XmlElement categoryElt   in doc.SelectNodes("//app:categories/atom:category", nsmgr))
            {
                // Only categories marked assignable and not carrying the deprecation element are
                // offered.
                if(null != categoryElt["assignable", YouTubeXmlns])
                {
                    if(null == categoryElt["deprecated", YouTubeXmlns])
                    {
                        string term    = categoryElt.GetAttribute("term");
                        // Categories with an empty term or label are skipped. For duplicate terms,
                        // only the first is kept.
                        if(!String.IsNullOrEmpty(term) && !hash.ContainsKey(term))
                        {
                            string label  = categoryElt.GetAttribute("label");
                            if(!String.IsNullOrEmpty(label))
                            {
                                MediaCategory cat = new MediaCategory(term, label);
                                hash[cat.Term]= cat;
                                categories.Add(cat);
                            }
                        }
                    }
                }
            }

            // An empty result is an error, so MediaCategories is never set to an empty array.
            if(0 == categories.Count)
            {
                throw new ApplicationException(LRZ("ytErrNoCategoriesFound"));
            }

            MediaCategories = categories.ToArray();
        }

        //
        // Show Help on this dialog.  Custom commands don't allow
        //   direct control of help contexts.  Also about boxes in
        //   general are not trivial to do through the API.
        //
        private const uint IDH_IDD_UPLOADTOYOUTUBE = 99072;

        private void HandleHelpRequested(object sender, HelpEventArgs args)
        {
            int hr = ShowHelp();
            // The help request counts as handled only when the host returns 0.
            args.Handled = (0 == hr);
        }

        public int ShowHelp()
        {
            return Vegas.COM.ShowHelp(UploadDialog.Handle, IDH_IDD_UPLOADTOYOUTUBE);
        }
    }
}
