namespace DravoNor.FB.ApeosPlus.CardsR.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DravoNor.FB.ApeosPlus.CardsR.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   現在のスレッドの CurrentUICulture プロパティをすべてのリソース参照に対して
        ///   オーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AdminEntryErrorMessage01 {
            get {
                return ResourceManager.GetString("AdminEntryErrorMessage01", resourceCulture);
            }
        }
        
        public static string AdminEntryErrorMessage02 {
            get {
                return ResourceManager.GetString("AdminEntryErrorMessage02", resourceCulture);
            }
        }
        
        public static string AdminEntryErrorMessage03 {
            get {
                return ResourceManager.GetString("AdminEntryErrorMessage03", resourceCulture);
            }
        }
        
        public static string AdminEntryErrorMessage04 {
            get {
                return ResourceManager.GetString("AdminEntryErrorMessage04", resourceCulture);
            }
        }
        
        public static string AdminEntryErrorMessage05 {
            get {
                return ResourceManager.GetString("AdminEntryErrorMessage05", resourceCulture);
            }
        }
        
        public static string AdminEntryErrorMessage06 {
            get {
                return ResourceManager.GetString("AdminEntryErrorMessage06", resourceCulture);
            }
        }
        
        public static string AdminEntryErrorMessage07 {
            get {
                return ResourceManager.GetString("AdminEntryErrorMessage07", resourceCulture);
            }
        }
        
        public static string AdminEntryErrorMessage08 {
            get {
                return ResourceManager.GetString("AdminEntryErrorMessage08", resourceCulture);
            }
        }
        
        public static string AdminEntryErrorMessage09 {
            get {
                return ResourceManager.GetString("AdminEntryErrorMessage09", resourceCulture);
            }
        }
        
        public static string AdminEntryErrorMessage10 {
            get {
                return ResourceManager.GetString("AdminEntryErrorMessage10", resourceCulture);
            }
        }
        
        public static string AdminEntryErrorMessage11 {
            get {
                return ResourceManager.GetString("AdminEntryErrorMessage11", resourceCulture);
            }
        }
        
        public static string AdminEntryErrorMessage12 {
            get {
                return ResourceManager.GetString("AdminEntryErrorMessage12", resourceCulture);
            }
        }
        
        public static string AdminEntryErrorMessage98 {
            get {
                return ResourceManager.GetString("AdminEntryErrorMessage98", resourceCulture);
            }
        }
        
        public static string AdminEntryErrorMessage99 {
            get {
                return ResourceManager.GetString("AdminEntryErrorMessage99", resourceCulture);
            }
        }
        
        public static string AdminEntryPopupDescription {
            get {
                return ResourceManager.GetString("AdminEntryPopupDescription", resourceCulture);
            }
        }
        
        public static string AdminEntryPopupTitle {
            get {
                return ResourceManager.GetString("AdminEntryPopupTitle", resourceCulture);
            }
        }
        
        public static string ApplicationExitErrorMessage {
            get {
                return ResourceManager.GetString("ApplicationExitErrorMessage", resourceCulture);
            }
        }
        
        public static string ApplicationNotCloseUploadDlgScanningErrorMessage {
            get {
                return ResourceManager.GetString("ApplicationNotCloseUploadDlgScanningErrorMessage", resourceCulture);
            }
        }
        
        public static string ApplicationProcessingScanningErrorMessage {
            get {
                return ResourceManager.GetString("ApplicationProcessingScanningErrorMessage", resourceCulture);
            }
        }
        
        public static string ApplicationStatusMessage00 {
            get {
                return ResourceManager.GetString("ApplicationStatusMessage00", resourceCulture);
            }
        }
        
        public static string ApplicationStatusMessage01 {
            get {
                return ResourceManager.GetString("ApplicationStatusMessage01", resourceCulture);
            }
        }
        
        public static string ApplicationStatusMessage10 {
            get {
                return ResourceManager.GetString("ApplicationStatusMessage10", resourceCulture);
            }
        }
        
        public static string ApplicationStatusMessage11 {
            get {
                return ResourceManager.GetString("ApplicationStatusMessage11", resourceCulture);
            }
        }
        
        public static string ApplicationStatusMessage12 {
            get {
                return ResourceManager.GetString("ApplicationStatusMessage12", resourceCulture);
            }
        }
        
        public static string ApplicationStatusMessage13 {
            get {
                return ResourceManager.GetString("ApplicationStatusMessage13", resourceCulture);
            }
        }
        
        public static string ApplicationStatusMessage14 {
            get {
                return ResourceManager.GetString("ApplicationStatusMessage14", resourceCulture);
            }
        }
        
        public static string ApplicationStatusMessage20 {
            get {
                return ResourceManager.GetString("ApplicationStatusMessage20", resourceCulture);
            }
        }
        
        public static string ApplicationStatusMessage21 {
            get {
                return ResourceManager.GetString("ApplicationStatusMessage21", resourceCulture);
            }
        }
        
        public static string ApplicationStatusMessage99 {
            get {
                return ResourceManager.GetString("ApplicationStatusMessage99", resourceCulture);
            }
        }
        
        public static string AreaCaptionAsMemberList {
            get {
                return ResourceManager.GetString("AreaCaptionAsMemberList", resourceCulture);
            }
        }
        
        public static string AreaCaptionAsTeamList {
            get {
                return ResourceManager.GetString("AreaCaptionAsTeamList", resourceCulture);
            }
        }
        
        public static string AreaCaptionAsUploadOptions {
            get {
                return ResourceManager.GetString("AreaCaptionAsUploadOptions", resourceCulture);
            }
        }
        
        public static string BlankEmailMessage {
            get {
                return ResourceManager.GetString("BlankEmailMessage", resourceCulture);
            }
        }
        
        public static string BlankPasswordMessage {
            get {
                return ResourceManager.GetString("BlankPasswordMessage", resourceCulture);
            }
        }
        
        public static string ButtonCaptionAsCancel {
            get {
                return ResourceManager.GetString("ButtonCaptionAsCancel", resourceCulture);
            }
        }
        
        public static string ButtonCaptionAsCancelScan {
            get {
                return ResourceManager.GetString("ButtonCaptionAsCancelScan", resourceCulture);
            }
        }
        
        public static string ButtonCaptionAsClearFind {
            get {
                return ResourceManager.GetString("ButtonCaptionAsClearFind", resourceCulture);
            }
        }
        
        public static string ButtonCaptionAsDelete {
            get {
                return ResourceManager.GetString("ButtonCaptionAsDelete", resourceCulture);
            }
        }
        
        public static string ButtonCaptionAsEntry {
            get {
                return ResourceManager.GetString("ButtonCaptionAsEntry", resourceCulture);
            }
        }
        
        public static string ButtonCaptionAsFileViewSwitch {
            get {
                return ResourceManager.GetString("ButtonCaptionAsFileViewSwitch", resourceCulture);
            }
        }
        
        public static string ButtonCaptionAsFind {
            get {
                return ResourceManager.GetString("ButtonCaptionAsFind", resourceCulture);
            }
        }
        
        public static string ButtonCaptionAsReSend {
            get {
                return ResourceManager.GetString("ButtonCaptionAsReSend", resourceCulture);
            }
        }
        
        public static string ButtonCaptionAsReSendList {
            get {
                return ResourceManager.GetString("ButtonCaptionAsReSendList", resourceCulture);
            }
        }
        
        public static string ButtonCaptionAsRetry {
            get {
                return ResourceManager.GetString("ButtonCaptionAsRetry", resourceCulture);
            }
        }
        
        public static string ButtonCaptionAsReturn {
            get {
                return ResourceManager.GetString("ButtonCaptionAsReturn", resourceCulture);
            }
        }
        
        public static string ButtonCaptionAsScan {
            get {
                return ResourceManager.GetString("ButtonCaptionAsScan", resourceCulture);
            }
        }
        
        public static string ButtonCaptionAsSync {
            get {
                return ResourceManager.GetString("ButtonCaptionAsSync", resourceCulture);
            }
        }
        
        public static string ButtonCaptionAsUploadDelete {
            get {
                return ResourceManager.GetString("ButtonCaptionAsUploadDelete", resourceCulture);
            }
        }
        
        public static string CancelScanCancelledMessage {
            get {
                return ResourceManager.GetString("CancelScanCancelledMessage", resourceCulture);
            }
        }
        
        public static string CancelScanCancelledMessageWhenAppClose {
            get {
                return ResourceManager.GetString("CancelScanCancelledMessageWhenAppClose", resourceCulture);
            }
        }
        
        public static string CancelScanConfirmationMessage {
            get {
                return ResourceManager.GetString("CancelScanConfirmationMessage", resourceCulture);
            }
        }
        
        public static string CancelScanConfirmationMessageWhenAppClose {
            get {
                return ResourceManager.GetString("CancelScanConfirmationMessageWhenAppClose", resourceCulture);
            }
        }
        
        public static string ControlCaptionAsDataOpenPrivate {
            get {
                return ResourceManager.GetString("ControlCaptionAsDataOpenPrivate", resourceCulture);
            }
        }
        
        public static string ControlCaptionAsDataOpenPublic {
            get {
                return ResourceManager.GetString("ControlCaptionAsDataOpenPublic", resourceCulture);
            }
        }
        
        public static string ControlCaptionAsListTeam {
            get {
                return ResourceManager.GetString("ControlCaptionAsListTeam", resourceCulture);
            }
        }
        
        public static string ControlCaptionAsOldPicAsDelete {
            get {
                return ResourceManager.GetString("ControlCaptionAsOldPicAsDelete", resourceCulture);
            }
        }
        
        public static string ControlCaptionAsOwnerAdd {
            get {
                return ResourceManager.GetString("ControlCaptionAsOwnerAdd", resourceCulture);
            }
        }
        
        public static string ControlCaptionAsOwnerAuthority {
            get {
                return ResourceManager.GetString("ControlCaptionAsOwnerAuthority", resourceCulture);
            }
        }
        
        public static string ControlCaptionAsStatusSelectedOwner {
            get {
                return ResourceManager.GetString("ControlCaptionAsStatusSelectedOwner", resourceCulture);
            }
        }
        
        public static string ControlCaptionAsUploadSetting {
            get {
                return ResourceManager.GetString("ControlCaptionAsUploadSetting", resourceCulture);
            }
        }
        
        public static string DefaultPopupTitle {
            get {
                return ResourceManager.GetString("DefaultPopupTitle", resourceCulture);
            }
        }
        
        public static string DeleteAuthTokenMessage {
            get {
                return ResourceManager.GetString("DeleteAuthTokenMessage", resourceCulture);
            }
        }
        
        public static string DeleteAuthTokenSuccessMessage {
            get {
                return ResourceManager.GetString("DeleteAuthTokenSuccessMessage", resourceCulture);
            }
        }
        
        public static string DeleteComplateMessage {
            get {
                return ResourceManager.GetString("DeleteComplateMessage", resourceCulture);
            }
        }
        
        public static string DeleteConfirmationMessage {
            get {
                return ResourceManager.GetString("DeleteConfirmationMessage", resourceCulture);
            }
        }
        
        public static string FelicaEntryErrorMessage01 {
            get {
                return ResourceManager.GetString("FelicaEntryErrorMessage01", resourceCulture);
            }
        }
        
        public static string FelicaEntryErrorMessage02 {
            get {
                return ResourceManager.GetString("FelicaEntryErrorMessage02", resourceCulture);
            }
        }
        
        public static string FelicaEntryErrorMessage03 {
            get {
                return ResourceManager.GetString("FelicaEntryErrorMessage03", resourceCulture);
            }
        }
        
        public static string FelicaEntryErrorMessage04 {
            get {
                return ResourceManager.GetString("FelicaEntryErrorMessage04", resourceCulture);
            }
        }
        
        public static string FelicaEntryErrorMessage05 {
            get {
                return ResourceManager.GetString("FelicaEntryErrorMessage05", resourceCulture);
            }
        }
        
        public static string FelicaEntryErrorMessage06 {
            get {
                return ResourceManager.GetString("FelicaEntryErrorMessage06", resourceCulture);
            }
        }
        
        public static string FelicaEntryErrorMessage07 {
            get {
                return ResourceManager.GetString("FelicaEntryErrorMessage07", resourceCulture);
            }
        }
        
        public static string FelicaEntryErrorMessage08 {
            get {
                return ResourceManager.GetString("FelicaEntryErrorMessage08", resourceCulture);
            }
        }
        
        public static string FelicaEntryErrorMessage98 {
            get {
                return ResourceManager.GetString("FelicaEntryErrorMessage98", resourceCulture);
            }
        }
        
        public static string FelicaEntryErrorMessage99 {
            get {
                return ResourceManager.GetString("FelicaEntryErrorMessage99", resourceCulture);
            }
        }
        
        public static string FelicaEntryPopupDescription {
            get {
                return ResourceManager.GetString("FelicaEntryPopupDescription", resourceCulture);
            }
        }
        
        public static string FelicaEntryPopupTitle {
            get {
                return ResourceManager.GetString("FelicaEntryPopupTitle", resourceCulture);
            }
        }
        
        public static string FelicaReadErrorMessage {
            get {
                return ResourceManager.GetString("FelicaReadErrorMessage", resourceCulture);
            }
        }
        
        public static string FindErrorMessage01 {
            get {
                return ResourceManager.GetString("FindErrorMessage01", resourceCulture);
            }
        }
        
        public static string FindErrorMessage02 {
            get {
                return ResourceManager.GetString("FindErrorMessage02", resourceCulture);
            }
        }
        
        public static string InvalidAuthTokenMessage {
            get {
                return ResourceManager.GetString("InvalidAuthTokenMessage", resourceCulture);
            }
        }
        
        public static string ItemCaptionAsEmail {
            get {
                return ResourceManager.GetString("ItemCaptionAsEmail", resourceCulture);
            }
        }
        
        public static string ItemCaptionAsFelicaId {
            get {
                return ResourceManager.GetString("ItemCaptionAsFelicaId", resourceCulture);
            }
        }
        
        public static string ItemCaptionAsFullName {
            get {
                return ResourceManager.GetString("ItemCaptionAsFullName", resourceCulture);
            }
        }
        
        public static string ItemCaptionAsOwner {
            get {
                return ResourceManager.GetString("ItemCaptionAsOwner", resourceCulture);
            }
        }
        
        public static string ItemCaptionAsPassword {
            get {
                return ResourceManager.GetString("ItemCaptionAsPassword", resourceCulture);
            }
        }
        
        public static string ItemCaptionAsTags {
            get {
                return ResourceManager.GetString("ItemCaptionAsTags", resourceCulture);
            }
        }
        
        public static string ItemCaptionAsTeamName {
            get {
                return ResourceManager.GetString("ItemCaptionAsTeamName", resourceCulture);
            }
        }
        
        public static string ItemTextAsMemberNotFound {
            get {
                return ResourceManager.GetString("ItemTextAsMemberNotFound", resourceCulture);
            }
        }
        
        public static string ItemTextAsOwnerNotSelect {
            get {
                return ResourceManager.GetString("ItemTextAsOwnerNotSelect", resourceCulture);
            }
        }
        
        public static string OwnerNotScannnigMessage {
            get {
                return ResourceManager.GetString("OwnerNotScannnigMessage", resourceCulture);
            }
        }
        
        public static string OwnerNotSelectMessage {
            get {
                return ResourceManager.GetString("OwnerNotSelectMessage", resourceCulture);
            }
        }
        
        public static string ReSendConfirmMessage {
            get {
                return ResourceManager.GetString("ReSendConfirmMessage", resourceCulture);
            }
        }
        
        public static string ScannerControlReleaseFailedMessage {
            get {
                return ResourceManager.GetString("ScannerControlReleaseFailedMessage", resourceCulture);
            }
        }
        
        public static string ScannerControlReserveFailedMessage {
            get {
                return ResourceManager.GetString("ScannerControlReserveFailedMessage", resourceCulture);
            }
        }
        
        public static string ScannerScanFailedMessage {
            get {
                return ResourceManager.GetString("ScannerScanFailedMessage", resourceCulture);
            }
        }
        
        public static string ScanResultNothing {
            get {
                return ResourceManager.GetString("ScanResultNothing", resourceCulture);
            }
        }
        
        public static string ScanResultOddNumberMessage {
            get {
                return ResourceManager.GetString("ScanResultOddNumberMessage", resourceCulture);
            }
        }
        
        public static string ScanResultUnmatchMessage {
            get {
                return ResourceManager.GetString("ScanResultUnmatchMessage", resourceCulture);
            }
        }
        
        public static string UploadCancelledMessage {
            get {
                return ResourceManager.GetString("UploadCancelledMessage", resourceCulture);
            }
        }
        
        public static string UploadCaptionAsOffline {
            get {
                return ResourceManager.GetString("UploadCaptionAsOffline", resourceCulture);
            }
        }
        
        public static string UploadComplateMessage {
            get {
                return ResourceManager.GetString("UploadComplateMessage", resourceCulture);
            }
        }
        
        public static string UploadCompleteMessage {
            get {
                return ResourceManager.GetString("UploadCompleteMessage", resourceCulture);
            }
        }
        
        public static string UploadErrorMessage03 {
            get {
                return ResourceManager.GetString("UploadErrorMessage03", resourceCulture);
            }
        }
        
        public static string UploadErrorMessage04 {
            get {
                return ResourceManager.GetString("UploadErrorMessage04", resourceCulture);
            }
        }
        
        public static string UploadErrorMessage05 {
            get {
                return ResourceManager.GetString("UploadErrorMessage05", resourceCulture);
            }
        }
        
        public static string UploadErrorMessage06 {
            get {
                return ResourceManager.GetString("UploadErrorMessage06", resourceCulture);
            }
        }
        
        public static string UploadErrorMessage07 {
            get {
                return ResourceManager.GetString("UploadErrorMessage07", resourceCulture);
            }
        }
        
        public static string UploadErrorMessage08 {
            get {
                return ResourceManager.GetString("UploadErrorMessage08", resourceCulture);
            }
        }
        
        public static string UploadErrorMessage09 {
            get {
                return ResourceManager.GetString("UploadErrorMessage09", resourceCulture);
            }
        }
        
        public static string UploadErrorMessage98 {
            get {
                return ResourceManager.GetString("UploadErrorMessage98", resourceCulture);
            }
        }
        
        public static string UploadErrorMessage99 {
            get {
                return ResourceManager.GetString("UploadErrorMessage99", resourceCulture);
            }
        }
        
        public static string UploadPendingExistsMessage {
            get {
                return ResourceManager.GetString("UploadPendingExistsMessage", resourceCulture);
            }
        }
        
        public static string UploadPendNothingMessage {
            get {
                return ResourceManager.GetString("UploadPendNothingMessage", resourceCulture);
            }
        }
        
        public static string UploadStatusMessage00 {
            get {
                return ResourceManager.GetString("UploadStatusMessage00", resourceCulture);
            }
        }
        
        public static string UploadStatusMessage01 {
            get {
                return ResourceManager.GetString("UploadStatusMessage01", resourceCulture);
            }
        }
        
        public static string UploadStatusMessage02 {
            get {
                return ResourceManager.GetString("UploadStatusMessage02", resourceCulture);
            }
        }
        
        public static string UploadStatusMessage03 {
            get {
                return ResourceManager.GetString("UploadStatusMessage03", resourceCulture);
            }
        }
        
        public static string UploadStatusMessage04 {
            get {
                return ResourceManager.GetString("UploadStatusMessage04", resourceCulture);
            }
        }
        
        public static string UploadStatusMessage05 {
            get {
                return ResourceManager.GetString("UploadStatusMessage05", resourceCulture);
            }
        }
        
        public static string UploadStatusMessage06 {
            get {
                return ResourceManager.GetString("UploadStatusMessage06", resourceCulture);
            }
        }
        
        public static string UploadStatusMessage07 {
            get {
                return ResourceManager.GetString("UploadStatusMessage07", resourceCulture);
            }
        }
        
        public static string UploadStatusMessage08 {
            get {
                return ResourceManager.GetString("UploadStatusMessage08", resourceCulture);
            }
        }
        
        public static string UploadStatusMessage98 {
            get {
                return ResourceManager.GetString("UploadStatusMessage98", resourceCulture);
            }
        }
        
        public static string UploadStatusMessage99 {
            get {
                return ResourceManager.GetString("UploadStatusMessage99", resourceCulture);
            }
        }
        
        public static string VersionChkStatusMessage00 {
            get {
                return ResourceManager.GetString("VersionChkStatusMessage00", resourceCulture);
            }
        }
        
        public static string VersionChkStatusMessage01 {
            get {
                return ResourceManager.GetString("VersionChkStatusMessage01", resourceCulture);
            }
        }
        
        public static string WebRequestFailedMessage {
            get {
                return ResourceManager.GetString("WebRequestFailedMessage", resourceCulture);
            }
        }
        
        public static string WebRequestFailedProxy01 {
            get {
                return ResourceManager.GetString("WebRequestFailedProxy01", resourceCulture);
            }
        }
        
        public static string WebRequestFailedProxy02 {
            get {
                return ResourceManager.GetString("WebRequestFailedProxy02", resourceCulture);
            }
        }
        
        public static string WriteDBErrorMessage00 {
            get {
                return ResourceManager.GetString("WriteDBErrorMessage00", resourceCulture);
            }
        }
        
        public static string WriteDBErrorMessage01 {
            get {
                return ResourceManager.GetString("WriteDBErrorMessage01", resourceCulture);
            }
        }
    }
}
