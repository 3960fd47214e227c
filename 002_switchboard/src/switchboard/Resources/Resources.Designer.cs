namespace switchboard.Resources {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("switchboard.Resources.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string formatStrDeleteObjects {
            get {
                return ResourceManager.GetString("formatStrDeleteObjects", resourceCulture);
            }
        }

        internal static string formatStrEntriesFromTo {
            get {
                return ResourceManager.GetString("formatStrEntriesFromTo", resourceCulture);
            }
        }
        
        internal static string formatStrTabLabelIncomingCalls {
            get {
                return ResourceManager.GetString("formatStrTabLabelIncomingCalls", resourceCulture);
            }
        }
        
        internal static string formatStrTabLabelLdapSearch {
            get {
                return ResourceManager.GetString("formatStrTabLabelLdapSearch", resourceCulture);
            }
        }
        
        internal static string formatStrTabLabelOutgoingCalls {
            get {
                return ResourceManager.GetString("formatStrTabLabelOutgoingCalls", resourceCulture);
            }
        }
        
        internal static string formatStrTabLabelParkedCalls {
            get {
                return ResourceManager.GetString("formatStrTabLabelParkedCalls", resourceCulture);
            }
        }
        
        internal static string formatStrTabLabelPbxSearch {
            get {
                return ResourceManager.GetString("formatStrTabLabelPbxSearch", resourceCulture);
            }
        }
        
        internal static string formatStrTabLabelWQCalls {
            get {
                return ResourceManager.GetString("formatStrTabLabelWQCalls", resourceCulture);
            }
        }
        
        internal static string formatStrTabLabelXferredCalls {
            get {
                return ResourceManager.GetString("formatStrTabLabelXferredCalls", resourceCulture);
            }
        }

        internal static string formatStrTipDragTransferTwo {
            get {
                return ResourceManager.GetString("formatStrTipDragTransferTwo", resourceCulture);
            }
        }

        internal static string formatStrWarningMovedPosDoublettes {
            get {
                return ResourceManager.GetString("formatStrWarningMovedPosDoublettes", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_c {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_c", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_cn {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_cn", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_company {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_company", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_department {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_department", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_description {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_description", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_displayName {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_displayName", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_distinguishedName {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_distinguishedName", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_e164 {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_e164", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_facsimileTelephoneNumber {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_facsimileTelephoneNumber", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_givenName {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_givenName", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_h323 {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_h323", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_homePhone {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_homePhone", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_info {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_info", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_l {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_l", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_mail {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_mail", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_mobile {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_mobile", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_objectClass {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_objectClass", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_otherHomePhone {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_otherHomePhone", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_otherMobile {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_otherMobile", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_otherTelephone {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_otherTelephone", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_otherTelephoneNumber {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_otherTelephoneNumber", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_postalCode {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_postalCode", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_roomNumber {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_roomNumber", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_sn {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_sn", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_st {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_st", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_streetAddress {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_streetAddress", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_telephoneNumber {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_telephoneNumber", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_title {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_title", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_UNKNOWN {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_UNKNOWN", resourceCulture);
            }
        }
        
        internal static string pelvovo_ldap_ILdapAttribute_url {
            get {
                return ResourceManager.GetString("pelvovo_ldap_ILdapAttribute_url", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IBoolState_Auto {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IBoolState_Auto", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IBoolState_OverrideFalse {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IBoolState_OverrideFalse", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IBoolState_OverrideTrue {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IBoolState_OverrideTrue", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_appointment {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_appointment", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_away {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_away", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_breakfast {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_breakfast", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_busy {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_busy", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_dinner {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_dinner", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_dnd {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_dnd", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_holiday {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_holiday", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_intransit {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_intransit", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_lookingforwork {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_lookingforwork", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_lunch {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_lunch", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_meal {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_meal", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_meeting {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_meeting", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_onthephone {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_onthephone", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_other {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_other", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_performance {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_performance", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_permanentabsence {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_permanentabsence", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_playing {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_playing", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_presentation {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_presentation", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_shopping {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_shopping", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_sleeping {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_sleeping", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_spectator {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_spectator", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_steering {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_steering", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_travel {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_travel", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_tv {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_tv", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_unknown {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_unknown", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_vacation {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_vacation", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_working {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_working", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IPresenceActivity_worship {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IPresenceActivity_worship", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_BC_Conf {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_BC_Conf", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_Bool {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_Bool", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_Broadcast {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_Broadcast", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_Config {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_Config", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_Dect {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_Dect", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_DirSearch {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_DirSearch", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_DTMFControl {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_DTMFControl", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_Ep {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_Ep", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_Executive {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_Executive", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_Gw {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_Gw", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_Loc {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_Loc", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_Map {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_Map", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_Mobility {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_Mobility", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_None {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_None", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_Other {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_Other", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_Trunk {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_Trunk", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_Vm {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_Vm", resourceCulture);
            }
        }
        
        internal static string pelvovo_pbx_IUserType_Waiting {
            get {
                return ResourceManager.GetString("pelvovo_pbx_IUserType_Waiting", resourceCulture);
            }
        }
        
        internal static string strAnErrorOccurred {
            get {
                return ResourceManager.GetString("strAnErrorOccurred", resourceCulture);
            }
        }
        
        internal static string strAppAlreadyRunning {
            get {
                return ResourceManager.GetString("strAppAlreadyRunning", resourceCulture);
            }
        }
        
        internal static string strBusyField {
            get {
                return ResourceManager.GetString("strBusyField", resourceCulture);
            }
        }
        
        internal static string strButtonBlindTransfer {
            get {
                return ResourceManager.GetString("strButtonBlindTransfer", resourceCulture);
            }
        }
        
        internal static string strButtonCallCompletion {
            get {
                return ResourceManager.GetString("strButtonCallCompletion", resourceCulture);
            }
        }
        
        internal static string strButtonConfirmAlarms {
            get {
                return ResourceManager.GetString("strButtonConfirmAlarms", resourceCulture);
            }
        }
        
        internal static string strButtonConfirmTrace {
            get {
                return ResourceManager.GetString("strButtonConfirmTrace", resourceCulture);
            }
        }
        
        internal static string strButtonConfirmWarnings {
            get {
                return ResourceManager.GetString("strButtonConfirmWarnings", resourceCulture);
            }
        }
        
        internal static string strButtonConnect {
            get {
                return ResourceManager.GetString("strButtonConnect", resourceCulture);
            }
        }
        
        internal static string strButtonConnectNth {
            get {
                return ResourceManager.GetString("strButtonConnectNth", resourceCulture);
            }
        }
        
        internal static string strButtonDiscIncoming {
            get {
                return ResourceManager.GetString("strButtonDiscIncoming", resourceCulture);
            }
        }
        
        internal static string strButtonDiscOutgoing {
            get {
                return ResourceManager.GetString("strButtonDiscOutgoing", resourceCulture);
            }
        }
        
        internal static string strButtonExplicitTransfer {
            get {
                return ResourceManager.GetString("strButtonExplicitTransfer", resourceCulture);
            }
        }
        
        internal static string strButtonHangupTransfer {
            get {
                return ResourceManager.GetString("strButtonHangupTransfer", resourceCulture);
            }
        }
        
        internal static string strButtonHelp {
            get {
                return ResourceManager.GetString("strButtonHelp", resourceCulture);
            }
        }
        
        internal static string strButtonHelpDefault {
            get {
                return ResourceManager.GetString("strButtonHelpDefault", resourceCulture);
            }
        }
        
        internal static string strButtonHoldRetrieve {
            get {
                return ResourceManager.GetString("strButtonHoldRetrieve", resourceCulture);
            }
        }
        
        internal static string strButtonMute {
            get {
                return ResourceManager.GetString("strButtonMute", resourceCulture);
            }
        }
        
        internal static string strButtonPark {
            get {
                return ResourceManager.GetString("strButtonPark", resourceCulture);
            }
        }
        
        internal static string strButtonRecordCall {
            get {
                return ResourceManager.GetString("strButtonRecordCall", resourceCulture);
            }
        }
        
        internal static string strButtonResetWindow {
            get {
                return ResourceManager.GetString("strButtonResetWindow", resourceCulture);
            }
        }
        
        internal static string strButtonRestartSession {
            get {
                return ResourceManager.GetString("strButtonRestartSession", resourceCulture);
            }
        }
        
        internal static string strButtonSendMessage {
            get {
                return ResourceManager.GetString("strButtonSendMessage", resourceCulture);
            }
        }
        
        internal static string strButtonToggleSearch {
            get {
                return ResourceManager.GetString("strButtonToggleSearch", resourceCulture);
            }
        }
        
        internal static string strButtonUnPark {
            get {
                return ResourceManager.GetString("strButtonUnPark", resourceCulture);
            }
        }
        
        internal static string strColHdrDate {
            get {
                return ResourceManager.GetString("strColHdrDate", resourceCulture);
            }
        }
        
        internal static string strColHdrDialInfo {
            get {
                return ResourceManager.GetString("strColHdrDialInfo", resourceCulture);
            }
        }
        
        internal static string strColHdrDisplay {
            get {
                return ResourceManager.GetString("strColHdrDisplay", resourceCulture);
            }
        }
        
        internal static string strColHdrFor {
            get {
                return ResourceManager.GetString("strColHdrFor", resourceCulture);
            }
        }
        
        internal static string strColHdrFrom {
            get {
                return ResourceManager.GetString("strColHdrFrom", resourceCulture);
            }
        }
        
        internal static string strColHdrInfo {
            get {
                return ResourceManager.GetString("strColHdrInfo", resourceCulture);
            }
        }
        
        internal static string strColHdrState {
            get {
                return ResourceManager.GetString("strColHdrState", resourceCulture);
            }
        }
        
        internal static string strColHdrTime {
            get {
                return ResourceManager.GetString("strColHdrTime", resourceCulture);
            }
        }
        
        internal static string strDefaultNewBFName {
            get {
                return ResourceManager.GetString("strDefaultNewBFName", resourceCulture);
            }
        }
        
        internal static string strDestination {
            get {
                return ResourceManager.GetString("strDestination", resourceCulture);
            }
        }
        
        internal static string strEmailSubjectDefault {
            get {
                return ResourceManager.GetString("strEmailSubjectDefault", resourceCulture);
            }
        }
        
        internal static string strFormatLdapManyEntries {
            get {
                return ResourceManager.GetString("strFormatLdapManyEntries", resourceCulture);
            }
        }
        
        internal static string strFormatNightSwitchSubmitFailed {
            get {
                return ResourceManager.GetString("strFormatNightSwitchSubmitFailed", resourceCulture);
            }
        }
        
        internal static string strHdrDialogConfiguration {
            get {
                return ResourceManager.GetString("strHdrDialogConfiguration", resourceCulture);
            }
        }
        
        internal static string strHeaderConfigPassword {
            get {
                return ResourceManager.GetString("strHeaderConfigPassword", resourceCulture);
            }
        }
        
        internal static string strLabelAlarmTimeout {
            get {
                return ResourceManager.GetString("strLabelAlarmTimeout", resourceCulture);
            }
        }
        
        internal static string strLabelAutoFocusOnCall {
            get {
                return ResourceManager.GetString("strLabelAutoFocusOnCall", resourceCulture);
            }
        }
        
        internal static string strLabelBLFDeactivate {
            get {
                return ResourceManager.GetString("strLabelBLFDeactivate", resourceCulture);
            }
        }
        
        internal static string strLabelBusyFieldName {
            get {
                return ResourceManager.GetString("strLabelBusyFieldName", resourceCulture);
            }
        }
        
        internal static string strLabelButtonCancel {
            get {
                return ResourceManager.GetString("strLabelButtonCancel", resourceCulture);
            }
        }
        
        internal static string strLabelButtonOk {
            get {
                return ResourceManager.GetString("strLabelButtonOk", resourceCulture);
            }
        }
        
        internal static string strLabelButtonSend {
            get {
                return ResourceManager.GetString("strLabelButtonSend", resourceCulture);
            }
        }
        
        internal static string strLabelCallbackNumber {
            get {
                return ResourceManager.GetString("strLabelCallbackNumber", resourceCulture);
            }
        }
        
        internal static string strLabelCFWrite {
            get {
                return ResourceManager.GetString("strLabelCFWrite", resourceCulture);
            }
        }
        
        internal static string strLabelConfigurationMaster {
            get {
                return ResourceManager.GetString("strLabelConfigurationMaster", resourceCulture);
            }
        }
        
        internal static string strLabelConnectedCallsDisplay {
            get {
                return ResourceManager.GetString("strLabelConnectedCallsDisplay", resourceCulture);
            }
        }
        
        internal static string strLabelDestinationNumber {
            get {
                return ResourceManager.GetString("strLabelDestinationNumber", resourceCulture);
            }
        }
        
        internal static string strLabelDiversion {
            get {
                return ResourceManager.GetString("strLabelDiversion", resourceCulture);
            }
        }
        
        internal static string strLabelDiversionCFNR {
            get {
                return ResourceManager.GetString("strLabelDiversionCFNR", resourceCulture);
            }
        }
        
        internal static string strLabelDiversionCFU {
            get {
                return ResourceManager.GetString("strLabelDiversionCFU", resourceCulture);
            }
        }
        
        internal static string strLabelDLAreaCode {
            get {
                return ResourceManager.GetString("strLabelDLAreaCode", resourceCulture);
            }
        }
        
        internal static string strLabelDLCountryCode {
            get {
                return ResourceManager.GetString("strLabelDLCountryCode", resourceCulture);
            }
        }
        
        internal static string strLabelDLExternalLine {
            get {
                return ResourceManager.GetString("strLabelDLExternalLine", resourceCulture);
            }
        }
        
        internal static string strLabelDLInternationalPrefix {
            get {
                return ResourceManager.GetString("strLabelDLInternationalPrefix", resourceCulture);
            }
        }
        
        internal static string strLabelDLNationalPrefix {
            get {
                return ResourceManager.GetString("strLabelDLNationalPrefix", resourceCulture);
            }
        }
        
        internal static string strLabelDLSubscribers {
            get {
                return ResourceManager.GetString("strLabelDLSubscribers", resourceCulture);
            }
        }
        
        internal static string strLabelDynPBX {
            get {
                return ResourceManager.GetString("strLabelDynPBX", resourceCulture);
            }
        }
        
        internal static string strLabelEndTime {
            get {
                return ResourceManager.GetString("strLabelEndTime", resourceCulture);
            }
        }
        
        internal static string strLabelExactSearch {
            get {
                return ResourceManager.GetString("strLabelExactSearch", resourceCulture);
            }
        }
        
        internal static string strLabelField {
            get {
                return ResourceManager.GetString("strLabelField", resourceCulture);
            }
        }
        
        internal static string strLabelFriday3 {
            get {
                return ResourceManager.GetString("strLabelFriday3", resourceCulture);
            }
        }
        
        internal static string strLabelFullscreenStartup {
            get {
                return ResourceManager.GetString("strLabelFullscreenStartup", resourceCulture);
            }
        }
        
        internal static string strLabelGenIpAddress {
            get {
                return ResourceManager.GetString("strLabelGenIpAddress", resourceCulture);
            }
        }
        
        internal static string strLabelGenIpAddressStandby {
            get {
                return ResourceManager.GetString("strLabelGenIpAddressStandby", resourceCulture);
            }
        }
        
        internal static string strLabelGenOperator {
            get {
                return ResourceManager.GetString("strLabelGenOperator", resourceCulture);
            }
        }
        
        internal static string strLabelGenPassword {
            get {
                return ResourceManager.GetString("strLabelGenPassword", resourceCulture);
            }
        }
        
        internal static string strLabelGenQueryUser {
            get {
                return ResourceManager.GetString("strLabelGenQueryUser", resourceCulture);
            }
        }
        
        internal static string strLabelGenUser {
            get {
                return ResourceManager.GetString("strLabelGenUser", resourceCulture);
            }
        }
        
        internal static string strLabelGenWQ {
            get {
                return ResourceManager.GetString("strLabelGenWQ", resourceCulture);
            }
        }
        
        internal static string strLabelHwID {
            get {
                return ResourceManager.GetString("strLabelHwID", resourceCulture);
            }
        }
        
        internal static string strLabelIndexedGroup {
            get {
                return ResourceManager.GetString("strLabelIndexedGroup", resourceCulture);
            }
        }
        
        internal static string strLabelLdapBaseDn {
            get {
                return ResourceManager.GetString("strLabelLdapBaseDn", resourceCulture);
            }
        }
        
        internal static string strLabelLdapBindUser {
            get {
                return ResourceManager.GetString("strLabelLdapBindUser", resourceCulture);
            }
        }
        
        internal static string strLabelLdapDetailAttrs {
            get {
                return ResourceManager.GetString("strLabelLdapDetailAttrs", resourceCulture);
            }
        }
        
        internal static string strLabelLdapDisplayAttrs {
            get {
                return ResourceManager.GetString("strLabelLdapDisplayAttrs", resourceCulture);
            }
        }
        
        internal static string strLabelLdapFilter {
            get {
                return ResourceManager.GetString("strLabelLdapFilter", resourceCulture);
            }
        }
        
        internal static string strLabelLdapNameAttrs {
            get {
                return ResourceManager.GetString("strLabelLdapNameAttrs", resourceCulture);
            }
        }
        
        internal static string strLabelLdapNumberAttrs {
            get {
                return ResourceManager.GetString("strLabelLdapNumberAttrs", resourceCulture);
            }
        }
        
        internal static string strLabelLdapPassword {
            get {
                return ResourceManager.GetString("strLabelLdapPassword", resourceCulture);
            }
        }
        
        internal static string strLabelLdapServer {
            get {
                return ResourceManager.GetString("strLabelLdapServer", resourceCulture);
            }
        }
        
        internal static string strLabelLocation {
            get {
                return ResourceManager.GetString("strLabelLocation", resourceCulture);
            }
        }
        
        internal static string strLabelMiscAllowCC {
            get {
                return ResourceManager.GetString("strLabelMiscAllowCC", resourceCulture);
            }
        }
        
        internal static string strLabelMiscHideOutCalls {
            get {
                return ResourceManager.GetString("strLabelMiscHideOutCalls", resourceCulture);
            }
        }
        
        internal static string strLabelMode {
            get {
                return ResourceManager.GetString("strLabelMode", resourceCulture);
            }
        }
        
        internal static string strLabelMonday3 {
            get {
                return ResourceManager.GetString("strLabelMonday3", resourceCulture);
            }
        }
        
        internal static string strLabelName {
            get {
                return ResourceManager.GetString("strLabelName", resourceCulture);
            }
        }
        
        internal static string strLabelNightSwitchGroup {
            get {
                return ResourceManager.GetString("strLabelNightSwitchGroup", resourceCulture);
            }
        }
        
        internal static string strLabelNodeNumber {
            get {
                return ResourceManager.GetString("strLabelNodeNumber", resourceCulture);
            }
        }
        
        internal static string strLabelNoMasterSearch {
            get {
                return ResourceManager.GetString("strLabelNoMasterSearch", resourceCulture);
            }
        }
        
        internal static string strLabelNumber {
            get {
                return ResourceManager.GetString("strLabelNumber", resourceCulture);
            }
        }
        
        internal static string strLabelNumberOnlyDial {
            get {
                return ResourceManager.GetString("strLabelNumberOnlyDial", resourceCulture);
            }
        }
        
        internal static string strLabelObjectState {
            get {
                return ResourceManager.GetString("strLabelObjectState", resourceCulture);
            }
        }
        
        internal static string strLabelObjectType {
            get {
                return ResourceManager.GetString("strLabelObjectType", resourceCulture);
            }
        }
        
        internal static string strLabelPhoneRecordGreeting {
            get {
                return ResourceManager.GetString("strLabelPhoneRecordGreeting", resourceCulture);
            }
        }
        
        internal static string strLabelPhoneRecordNo {
            get {
                return ResourceManager.GetString("strLabelPhoneRecordNo", resourceCulture);
            }
        }
        
        internal static string strLabelPhoneRecordRecording {
            get {
                return ResourceManager.GetString("strLabelPhoneRecordRecording", resourceCulture);
            }
        }
        
        internal static string strLabelPresenceActivity {
            get {
                return ResourceManager.GetString("strLabelPresenceActivity", resourceCulture);
            }
        }
        
        internal static string strLabelPresenceNote {
            get {
                return ResourceManager.GetString("strLabelPresenceNote", resourceCulture);
            }
        }
        
        internal static string strLabelPresenceWrite {
            get {
                return ResourceManager.GetString("strLabelPresenceWrite", resourceCulture);
            }
        }
        
        internal static string strLabelSaturday3 {
            get {
                return ResourceManager.GetString("strLabelSaturday3", resourceCulture);
            }
        }
        
        internal static string strLabelSearchSize {
            get {
                return ResourceManager.GetString("strLabelSearchSize", resourceCulture);
            }
        }
        
        internal static string strLabelSendMessage {
            get {
                return ResourceManager.GetString("strLabelSendMessage", resourceCulture);
            }
        }
        
        internal static string strLabelSpeedyCallDeleteChecked {
            get {
                return ResourceManager.GetString("strLabelSpeedyCallDeleteChecked", resourceCulture);
            }
        }
        
        internal static string strLabelStartTime {
            get {
                return ResourceManager.GetString("strLabelStartTime", resourceCulture);
            }
        }
        
        internal static string strLabelSunday3 {
            get {
                return ResourceManager.GetString("strLabelSunday3", resourceCulture);
            }
        }
        
        internal static string strLabelTabGeneral {
            get {
                return ResourceManager.GetString("strLabelTabGeneral", resourceCulture);
            }
        }
        
        internal static string strLabelTabLdap {
            get {
                return ResourceManager.GetString("strLabelTabLdap", resourceCulture);
            }
        }
        
        internal static string strLabelTabLdapLocation {
            get {
                return ResourceManager.GetString("strLabelTabLdapLocation", resourceCulture);
            }
        }
        
        internal static string strLabelTabMessages {
            get {
                return ResourceManager.GetString("strLabelTabMessages", resourceCulture);
            }
        }
        
        internal static string strLabelTabMisc {
            get {
                return ResourceManager.GetString("strLabelTabMisc", resourceCulture);
            }
        }
        
        internal static string strLabelTabRights {
            get {
                return ResourceManager.GetString("strLabelTabRights", resourceCulture);
            }
        }
        
        internal static string strLabelThursday3 {
            get {
                return ResourceManager.GetString("strLabelThursday3", resourceCulture);
            }
        }
        
        internal static string strLabelTLS {
            get {
                return ResourceManager.GetString("strLabelTLS", resourceCulture);
            }
        }
        
        internal static string strLabelTrace {
            get {
                return ResourceManager.GetString("strLabelTrace", resourceCulture);
            }
        }
        
        internal static string strLabelTuesday3 {
            get {
                return ResourceManager.GetString("strLabelTuesday3", resourceCulture);
            }
        }
        
        internal static string strLabelWednesday3 {
            get {
                return ResourceManager.GetString("strLabelWednesday3", resourceCulture);
            }
        }
        
        internal static string strLdapConfigNotOk {
            get {
                return ResourceManager.GetString("strLdapConfigNotOk", resourceCulture);
            }
        }
        
        internal static string strLdapInput {
            get {
                return ResourceManager.GetString("strLdapInput", resourceCulture);
            }
        }
        
        internal static string strLdapOneEntry {
            get {
                return ResourceManager.GetString("strLdapOneEntry", resourceCulture);
            }
        }
        
        internal static string strLdapZeroEntries {
            get {
                return ResourceManager.GetString("strLdapZeroEntries", resourceCulture);
            }
        }
        
        internal static string strMenuHdrConfiguration {
            get {
                return ResourceManager.GetString("strMenuHdrConfiguration", resourceCulture);
            }
        }
        
        internal static string strMenuHdrExit {
            get {
                return ResourceManager.GetString("strMenuHdrExit", resourceCulture);
            }
        }
        
        internal static string strMenuHdrFile {
            get {
                return ResourceManager.GetString("strMenuHdrFile", resourceCulture);
            }
        }
        
        internal static string strMenuHdrSave {
            get {
                return ResourceManager.GetString("strMenuHdrSave", resourceCulture);
            }
        }
        
        internal static string strMenuHdrWikiHelp {
            get {
                return ResourceManager.GetString("strMenuHdrWikiHelp", resourceCulture);
            }
        }
        
        internal static string strMenuItemAddLabel {
            get {
                return ResourceManager.GetString("strMenuItemAddLabel", resourceCulture);
            }
        }
        
        internal static string strMenuItemAddShortcut {
            get {
                return ResourceManager.GetString("strMenuItemAddShortcut", resourceCulture);
            }
        }
        
        internal static string strMenuItemAll {
            get {
                return ResourceManager.GetString("strMenuItemAll", resourceCulture);
            }
        }
        
        internal static string strMenuItemBarPBX {
            get {
                return ResourceManager.GetString("strMenuItemBarPBX", resourceCulture);
            }
        }
        
        internal static string strMenuItemCall {
            get {
                return ResourceManager.GetString("strMenuItemCall", resourceCulture);
            }
        }
        
        internal static string strMenuItemCall_DoubleClick {
            get {
                return ResourceManager.GetString("strMenuItemCall_DoubleClick", resourceCulture);
            }
        }
        
        internal static string strMenuItemCallNoCF {
            get {
                return ResourceManager.GetString("strMenuItemCallNoCF", resourceCulture);
            }
        }
        
        internal static string strMenuItemConnectCall {
            get {
                return ResourceManager.GetString("strMenuItemConnectCall", resourceCulture);
            }
        }
        
        internal static string strMenuItemDelete {
            get {
                return ResourceManager.GetString("strMenuItemDelete", resourceCulture);
            }
        }
        
        internal static string strMenuItemDetails {
            get {
                return ResourceManager.GetString("strMenuItemDetails", resourceCulture);
            }
        }
        
        internal static string strMenuItemDisconnectCall {
            get {
                return ResourceManager.GetString("strMenuItemDisconnectCall", resourceCulture);
            }
        }
        
        internal static string strMenuItemDisplayName {
            get {
                return ResourceManager.GetString("strMenuItemDisplayName", resourceCulture);
            }
        }
        
        internal static string strMenuItemEdit {
            get {
                return ResourceManager.GetString("strMenuItemEdit", resourceCulture);
            }
        }
        
        internal static string strMenuItemFreeText {
            get {
                return ResourceManager.GetString("strMenuItemFreeText", resourceCulture);
            }
        }
        
        internal static string strMenuItemGroup {
            get {
                return ResourceManager.GetString("strMenuItemGroup", resourceCulture);
            }
        }
        
        internal static string strMenuItemGroups {
            get {
                return ResourceManager.GetString("strMenuItemGroups", resourceCulture);
            }
        }
        
        internal static string strMenuItemHoldRetrieveCall {
            get {
                return ResourceManager.GetString("strMenuItemHoldRetrieveCall", resourceCulture);
            }
        }
        
        internal static string strMenuItemJournalDetailsForCall {
            get {
                return ResourceManager.GetString("strMenuItemJournalDetailsForCall", resourceCulture);
            }
        }
        
        internal static string strMenuItemMove {
            get {
                return ResourceManager.GetString("strMenuItemMove", resourceCulture);
            }
        }
        
        internal static string strMenuItemMultiline {
            get {
                return ResourceManager.GetString("strMenuItemMultiline", resourceCulture);
            }
        }
        
        internal static string strMenuItemNumber {
            get {
                return ResourceManager.GetString("strMenuItemNumber", resourceCulture);
            }
        }
        
        internal static string strMenuItemParkCall {
            get {
                return ResourceManager.GetString("strMenuItemParkCall", resourceCulture);
            }
        }
        
        internal static string strMenuItemPickupCall {
            get {
                return ResourceManager.GetString("strMenuItemPickupCall", resourceCulture);
            }
        }
        
        internal static string strMenuItemSelect {
            get {
                return ResourceManager.GetString("strMenuItemSelect", resourceCulture);
            }
        }
        
        internal static string strMenuItemSingleline {
            get {
                return ResourceManager.GetString("strMenuItemSingleline", resourceCulture);
            }
        }
        
        internal static string strMenuItemSort {
            get {
                return ResourceManager.GetString("strMenuItemSort", resourceCulture);
            }
        }
        
        internal static string strMenuItemUnParkCall {
            get {
                return ResourceManager.GetString("strMenuItemUnParkCall", resourceCulture);
            }
        }
        
        internal static string strMessageCallback {
            get {
                return ResourceManager.GetString("strMessageCallback", resourceCulture);
            }
        }
        
        internal static string strModifierKeysAlt {
            get {
                return ResourceManager.GetString("strModifierKeysAlt", resourceCulture);
            }
        }
        
        internal static string strModifierKeysControl {
            get {
                return ResourceManager.GetString("strModifierKeysControl", resourceCulture);
            }
        }
        
        internal static string strModifierKeysShift {
            get {
                return ResourceManager.GetString("strModifierKeysShift", resourceCulture);
            }
        }
        
        internal static string strModifierKeysWindows {
            get {
                return ResourceManager.GetString("strModifierKeysWindows", resourceCulture);
            }
        }
        
        internal static string strNumberInputNoSearch {
            get {
                return ResourceManager.GetString("strNumberInputNoSearch", resourceCulture);
            }
        }
        
        internal static string strObjectStateActive {
            get {
                return ResourceManager.GetString("strObjectStateActive", resourceCulture);
            }
        }
        
        internal static string strObjectStateAlert {
            get {
                return ResourceManager.GetString("strObjectStateAlert", resourceCulture);
            }
        }
        
        internal static string strObjectStateRegistered {
            get {
                return ResourceManager.GetString("strObjectStateRegistered", resourceCulture);
            }
        }
        
        internal static string strObjectStateUnknown {
            get {
                return ResourceManager.GetString("strObjectStateUnknown", resourceCulture);
            }
        }
        
        internal static string strObjectStateUnregistered {
            get {
                return ResourceManager.GetString("strObjectStateUnregistered", resourceCulture);
            }
        }
        
        internal static string strSessionFW {
            get {
                return ResourceManager.GetString("strSessionFW", resourceCulture);
            }
        }
        
        internal static string strSessionLocation {
            get {
                return ResourceManager.GetString("strSessionLocation", resourceCulture);
            }
        }
        
        internal static string strSessionSoapVersion {
            get {
                return ResourceManager.GetString("strSessionSoapVersion", resourceCulture);
            }
        }
        
        internal static string strSessionState {
            get {
                return ResourceManager.GetString("strSessionState", resourceCulture);
            }
        }
        
        internal static string strSessionSystemName {
            get {
                return ResourceManager.GetString("strSessionSystemName", resourceCulture);
            }
        }
        
        internal static string strTextHowToPhoneRecord {
            get {
                return ResourceManager.GetString("strTextHowToPhoneRecord", resourceCulture);
            }
        }
        
        internal static string strTextPasswordsMismatch {
            get {
                return ResourceManager.GetString("strTextPasswordsMismatch", resourceCulture);
            }
        }
        
        internal static string strTextTryAgain {
            get {
                return ResourceManager.GetString("strTextTryAgain", resourceCulture);
            }
        }
        
        internal static string strTextWrongInput {
            get {
                return ResourceManager.GetString("strTextWrongInput", resourceCulture);
            }
        }
        
        internal static string strTipAddBF {
            get {
                return ResourceManager.GetString("strTipAddBF", resourceCulture);
            }
        }
        
        internal static string strTipAddress {
            get {
                return ResourceManager.GetString("strTipAddress", resourceCulture);
            }
        }
        
        internal static string strTipAddTimeMap {
            get {
                return ResourceManager.GetString("strTipAddTimeMap", resourceCulture);
            }
        }
        
        internal static string strTipAllCalls {
            get {
                return ResourceManager.GetString("strTipAllCalls", resourceCulture);
            }
        }
        
        internal static string strTipAllowCC {
            get {
                return ResourceManager.GetString("strTipAllowCC", resourceCulture);
            }
        }
        
        internal static string strTipAnonymous {
            get {
                return ResourceManager.GetString("strTipAnonymous", resourceCulture);
            }
        }
        
        internal static string strTipBarredPBX {
            get {
                return ResourceManager.GetString("strTipBarredPBX", resourceCulture);
            }
        }
        
        internal static string strTipBfLockUnlockTextFields {
            get {
                return ResourceManager.GetString("strTipBfLockUnlockTextFields", resourceCulture);
            }
        }
        
        internal static string strTipBfOneWindow {
            get {
                return ResourceManager.GetString("strTipBfOneWindow", resourceCulture);
            }
        }
        
        internal static string strTipBfOneWindowLeft {
            get {
                return ResourceManager.GetString("strTipBfOneWindowLeft", resourceCulture);
            }
        }
        
        internal static string strTipBfTwoWindows {
            get {
                return ResourceManager.GetString("strTipBfTwoWindows", resourceCulture);
            }
        }
        
        internal static string strTipBody {
            get {
                return ResourceManager.GetString("strTipBody", resourceCulture);
            }
        }
        
        internal static string strTipBoolStateOff {
            get {
                return ResourceManager.GetString("strTipBoolStateOff", resourceCulture);
            }
        }
        
        internal static string strTipBoolStateOn {
            get {
                return ResourceManager.GetString("strTipBoolStateOn", resourceCulture);
            }
        }
        
        internal static string strTipBoolStateUnknown {
            get {
                return ResourceManager.GetString("strTipBoolStateUnknown", resourceCulture);
            }
        }
        
        internal static string strTipBusinessPhone {
            get {
                return ResourceManager.GetString("strTipBusinessPhone", resourceCulture);
            }
        }
        
        internal static string strTipButtonBFWindow {
            get {
                return ResourceManager.GetString("strTipButtonBFWindow", resourceCulture);
            }
        }
        
        internal static string strTipButtonContentToggle {
            get {
                return ResourceManager.GetString("strTipButtonContentToggle", resourceCulture);
            }
        }
        
        internal static string strTipButtonFullScreen {
            get {
                return ResourceManager.GetString("strTipButtonFullScreen", resourceCulture);
            }
        }
        
        internal static string strTipButtonFullScreenEnd {
            get {
                return ResourceManager.GetString("strTipButtonFullScreenEnd", resourceCulture);
            }
        }
        
        internal static string strTipButtonHelp {
            get {
                return ResourceManager.GetString("strTipButtonHelp", resourceCulture);
            }
        }
        
        internal static string strTipButtonLayout {
            get {
                return ResourceManager.GetString("strTipButtonLayout", resourceCulture);
            }
        }
        
        internal static string strTipButtonMinimizeTray {
            get {
                return ResourceManager.GetString("strTipButtonMinimizeTray", resourceCulture);
            }
        }
        
        internal static string strTipCallCompletion {
            get {
                return ResourceManager.GetString("strTipCallCompletion", resourceCulture);
            }
        }
        
        internal static string strTipCallJournal {
            get {
                return ResourceManager.GetString("strTipCallJournal", resourceCulture);
            }
        }
        
        internal static string strTipCallState {
            get {
                return ResourceManager.GetString("strTipCallState", resourceCulture);
            }
        }
        
        internal static string strTipClearSearchButton {
            get {
                return ResourceManager.GetString("strTipClearSearchButton", resourceCulture);
            }
        }
        
        internal static string strTipClose {
            get {
                return ResourceManager.GetString("strTipClose", resourceCulture);
            }
        }
        
        internal static string strTipCompany {
            get {
                return ResourceManager.GetString("strTipCompany", resourceCulture);
            }
        }
        
        internal static string strTipConfigPassword {
            get {
                return ResourceManager.GetString("strTipConfigPassword", resourceCulture);
            }
        }
        
        internal static string strTipConfigurationMaster {
            get {
                return ResourceManager.GetString("strTipConfigurationMaster", resourceCulture);
            }
        }
        
        internal static string strTipDate {
            get {
                return ResourceManager.GetString("strTipDate", resourceCulture);
            }
        }
        
        internal static string strTipDepartment {
            get {
                return ResourceManager.GetString("strTipDepartment", resourceCulture);
            }
        }
        
        internal static string strTipDestinationPreview {
            get {
                return ResourceManager.GetString("strTipDestinationPreview", resourceCulture);
            }
        }
        
        internal static string strTipDetails {
            get {
                return ResourceManager.GetString("strTipDetails", resourceCulture);
            }
        }
        
        internal static string strTipDisconnected {
            get {
                return ResourceManager.GetString("strTipDisconnected", resourceCulture);
            }
        }
        
        internal static string strTipDisplayName {
            get {
                return ResourceManager.GetString("strTipDisplayName", resourceCulture);
            }
        }
        
        internal static string strTipDiversion {
            get {
                return ResourceManager.GetString("strTipDiversion", resourceCulture);
            }
        }
        
        internal static string strTipDiversionCFNR {
            get {
                return ResourceManager.GetString("strTipDiversionCFNR", resourceCulture);
            }
        }
        
        internal static string strTipDiversionCFU {
            get {
                return ResourceManager.GetString("strTipDiversionCFU", resourceCulture);
            }
        }
        
        internal static string strTipDivertedCall {
            get {
                return ResourceManager.GetString("strTipDivertedCall", resourceCulture);
            }
        }
        
        internal static string strTipDragBlindTransfer {
            get {
                return ResourceManager.GetString("strTipDragBlindTransfer", resourceCulture);
            }
        }
        
        internal static string strTipDragFetchWQCall {
            get {
                return ResourceManager.GetString("strTipDragFetchWQCall", resourceCulture);
            }
        }
        
        internal static string strTipDragFetchXferCall {
            get {
                return ResourceManager.GetString("strTipDragFetchXferCall", resourceCulture);
            }
        }
        
        internal static string strTipDragPark {
            get {
                return ResourceManager.GetString("strTipDragPark", resourceCulture);
            }
        }
        
        internal static string strTipDragThrowCallIntoWq {
            get {
                return ResourceManager.GetString("strTipDragThrowCallIntoWq", resourceCulture);
            }
        }
        
        internal static string strTipDragUnpark {
            get {
                return ResourceManager.GetString("strTipDragUnpark", resourceCulture);
            }
        }
        
        internal static string strTipDuration {
            get {
                return ResourceManager.GetString("strTipDuration", resourceCulture);
            }
        }
        
        internal static string strTipDynPBX {
            get {
                return ResourceManager.GetString("strTipDynPBX", resourceCulture);
            }
        }
        
        internal static string strTipEditValueClick {
            get {
                return ResourceManager.GetString("strTipEditValueClick", resourceCulture);
            }
        }
        
        internal static string strTipEncryptionIsActive {
            get {
                return ResourceManager.GetString("strTipEncryptionIsActive", resourceCulture);
            }
        }
        
        internal static string strTipEraseList {
            get {
                return ResourceManager.GetString("strTipEraseList", resourceCulture);
            }
        }
        
        internal static string strTipExpanderAdvanced {
            get {
                return ResourceManager.GetString("strTipExpanderAdvanced", resourceCulture);
            }
        }
        
        internal static string strTipExpanderGroups {
            get {
                return ResourceManager.GetString("strTipExpanderGroups", resourceCulture);
            }
        }
        
        internal static string strTipExternalCall {
            get {
                return ResourceManager.GetString("strTipExternalCall", resourceCulture);
            }
        }
        
        internal static string strTipFallbackCall {
            get {
                return ResourceManager.GetString("strTipFallbackCall", resourceCulture);
            }
        }
        
        internal static string strTipFaxPhone {
            get {
                return ResourceManager.GetString("strTipFaxPhone", resourceCulture);
            }
        }
        
        internal static string strTipGroupItem {
            get {
                return ResourceManager.GetString("strTipGroupItem", resourceCulture);
            }
        }
        
        internal static string strTipGroupSearch {
            get {
                return ResourceManager.GetString("strTipGroupSearch", resourceCulture);
            }
        }
        
        internal static string strTipHideOutCalls {
            get {
                return ResourceManager.GetString("strTipHideOutCalls", resourceCulture);
            }
        }
        
        internal static string strTipHomePhone {
            get {
                return ResourceManager.GetString("strTipHomePhone", resourceCulture);
            }
        }
        
        internal static string strTipHour {
            get {
                return ResourceManager.GetString("strTipHour", resourceCulture);
            }
        }
        
        internal static string strTipHttpPw {
            get {
                return ResourceManager.GetString("strTipHttpPw", resourceCulture);
            }
        }
        
        internal static string strTipHttpUser {
            get {
                return ResourceManager.GetString("strTipHttpUser", resourceCulture);
            }
        }
        
        internal static string strTipHwID {
            get {
                return ResourceManager.GetString("strTipHwID", resourceCulture);
            }
        }
        
        internal static string strTipInboundCall {
            get {
                return ResourceManager.GetString("strTipInboundCall", resourceCulture);
            }
        }
        
        internal static string strTipInboundCalls {
            get {
                return ResourceManager.GetString("strTipInboundCalls", resourceCulture);
            }
        }
        
        internal static string strTipIndexedGroup {
            get {
                return ResourceManager.GetString("strTipIndexedGroup", resourceCulture);
            }
        }
        
        internal static string strTipInfo {
            get {
                return ResourceManager.GetString("strTipInfo", resourceCulture);
            }
        }
        
        internal static string strTipIpAddrPbx {
            get {
                return ResourceManager.GetString("strTipIpAddrPbx", resourceCulture);
            }
        }
        
        internal static string strTipIpAddrPbxStandby {
            get {
                return ResourceManager.GetString("strTipIpAddrPbxStandby", resourceCulture);
            }
        }
        
        internal static string strTipJournalDetailsAvailable {
            get {
                return ResourceManager.GetString("strTipJournalDetailsAvailable", resourceCulture);
            }
        }
        
        internal static string strTipLdapBaseDn {
            get {
                return ResourceManager.GetString("strTipLdapBaseDn", resourceCulture);
            }
        }
        
        internal static string strTipLdapBindPw {
            get {
                return ResourceManager.GetString("strTipLdapBindPw", resourceCulture);
            }
        }
        
        internal static string strTipLdapBindUser {
            get {
                return ResourceManager.GetString("strTipLdapBindUser", resourceCulture);
            }
        }
        
        internal static string strTipLdapDetailAttrs {
            get {
                return ResourceManager.GetString("strTipLdapDetailAttrs", resourceCulture);
            }
        }
        
        internal static string strTipLdapDisplayAttrs {
            get {
                return ResourceManager.GetString("strTipLdapDisplayAttrs", resourceCulture);
            }
        }
        
        internal static string strTipLdapFilter {
            get {
                return ResourceManager.GetString("strTipLdapFilter", resourceCulture);
            }
        }
        
        internal static string strTipLdapNameAttrs {
            get {
                return ResourceManager.GetString("strTipLdapNameAttrs", resourceCulture);
            }
        }
        
        internal static string strTipLdapNumberAttrs {
            get {
                return ResourceManager.GetString("strTipLdapNumberAttrs", resourceCulture);
            }
        }
        
        internal static string strTipLdapServer {
            get {
                return ResourceManager.GetString("strTipLdapServer", resourceCulture);
            }
        }
        
        internal static string strTipLocation {
            get {
                return ResourceManager.GetString("strTipLocation", resourceCulture);
            }
        }
        
        internal static string strTipLongName {
            get {
                return ResourceManager.GetString("strTipLongName", resourceCulture);
            }
        }
        
        internal static string strTipMemberCount {
            get {
                return ResourceManager.GetString("strTipMemberCount", resourceCulture);
            }
        }
        
        internal static string strTipMinute {
            get {
                return ResourceManager.GetString("strTipMinute", resourceCulture);
            }
        }
        
        internal static string strTipMobilePhone {
            get {
                return ResourceManager.GetString("strTipMobilePhone", resourceCulture);
            }
        }
        
        internal static string strTipMoreEntries {
            get {
                return ResourceManager.GetString("strTipMoreEntries", resourceCulture);
            }
        }
        
        internal static string strTipMutedCall {
            get {
                return ResourceManager.GetString("strTipMutedCall", resourceCulture);
            }
        }
        
        internal static string strTipNameWQ {
            get {
                return ResourceManager.GetString("strTipNameWQ", resourceCulture);
            }
        }
        
        internal static string strTipNumber {
            get {
                return ResourceManager.GetString("strTipNumber", resourceCulture);
            }
        }
        
        internal static string strTipNumBFEntries {
            get {
                return ResourceManager.GetString("strTipNumBFEntries", resourceCulture);
            }
        }
        
        internal static string strTipObjectType {
            get {
                return ResourceManager.GetString("strTipObjectType", resourceCulture);
            }
        }
        
        internal static string strTipOnAcceptSwitchToSearchScreen {
            get {
                return ResourceManager.GetString("strTipOnAcceptSwitchToSearchScreen", resourceCulture);
            }
        }
        
        internal static string strTipOptions {
            get {
                return ResourceManager.GetString("strTipOptions", resourceCulture);
            }
        }
        
        internal static string strTipOutboundCall {
            get {
                return ResourceManager.GetString("strTipOutboundCall", resourceCulture);
            }
        }
        
        internal static string strTipOutboundCalls {
            get {
                return ResourceManager.GetString("strTipOutboundCalls", resourceCulture);
            }
        }
        
        internal static string strTipPbxOperator {
            get {
                return ResourceManager.GetString("strTipPbxOperator", resourceCulture);
            }
        }
        
        internal static string strTipPBXSearchIndex {
            get {
                return ResourceManager.GetString("strTipPBXSearchIndex", resourceCulture);
            }
        }
        
        internal static string strTipPlaceCallShortcut {
            get {
                return ResourceManager.GetString("strTipPlaceCallShortcut", resourceCulture);
            }
        }
        
        internal static string strTipPresenceActivity {
            get {
                return ResourceManager.GetString("strTipPresenceActivity", resourceCulture);
            }
        }
        
        internal static string strTipPresenceNote {
            get {
                return ResourceManager.GetString("strTipPresenceNote", resourceCulture);
            }
        }
        
        internal static string strTipPrevEntries {
            get {
                return ResourceManager.GetString("strTipPrevEntries", resourceCulture);
            }
        }
        
        internal static string strTipPrint {
            get {
                return ResourceManager.GetString("strTipPrint", resourceCulture);
            }
        }
        
        internal static string strTipPrivAddress {
            get {
                return ResourceManager.GetString("strTipPrivAddress", resourceCulture);
            }
        }
        
        internal static string strTipQueryUser {
            get {
                return ResourceManager.GetString("strTipQueryUser", resourceCulture);
            }
        }
        
        internal static string strTipRemoveBFTab {
            get {
                return ResourceManager.GetString("strTipRemoveBFTab", resourceCulture);
            }
        }
        
        internal static string strTipRemoveTimeMap {
            get {
                return ResourceManager.GetString("strTipRemoveTimeMap", resourceCulture);
            }
        }
        
        internal static string strTipRepeatPassword {
            get {
                return ResourceManager.GetString("strTipRepeatPassword", resourceCulture);
            }
        }
        
        internal static string strTipRestart {
            get {
                return ResourceManager.GetString("strTipRestart", resourceCulture);
            }
        }
        
        internal static string strTipSearchBy {
            get {
                return ResourceManager.GetString("strTipSearchBy", resourceCulture);
            }
        }
        
        internal static string strTipSearchFilterPreview {
            get {
                return ResourceManager.GetString("strTipSearchFilterPreview", resourceCulture);
            }
        }
        
        internal static string strTipSearchInfo {
            get {
                return ResourceManager.GetString("strTipSearchInfo", resourceCulture);
            }
        }
        
        internal static string strTipSendMessageEmail {
            get {
                return ResourceManager.GetString("strTipSendMessageEmail", resourceCulture);
            }
        }
        
        internal static string strTipSendMessageShortcut {
            get {
                return ResourceManager.GetString("strTipSendMessageShortcut", resourceCulture);
            }
        }
        
        internal static string strTipSessionState {
            get {
                return ResourceManager.GetString("strTipSessionState", resourceCulture);
            }
        }
        
        internal static string strTipShortcut {
            get {
                return ResourceManager.GetString("strTipShortcut", resourceCulture);
            }
        }
        
        internal static string strTipStopGreeting {
            get {
                return ResourceManager.GetString("strTipStopGreeting", resourceCulture);
            }
        }
        
        internal static string strTipSubject {
            get {
                return ResourceManager.GetString("strTipSubject", resourceCulture);
            }
        }
        
        internal static string strTipTargetState {
            get {
                return ResourceManager.GetString("strTipTargetState", resourceCulture);
            }
        }
        
        internal static string strTipToggleBF {
            get {
                return ResourceManager.GetString("strTipToggleBF", resourceCulture);
            }
        }
        
        internal static string strTipTraceButton {
            get {
                return ResourceManager.GetString("strTipTraceButton", resourceCulture);
            }
        }
        
        internal static string strTipUnansweredCalls {
            get {
                return ResourceManager.GetString("strTipUnansweredCalls", resourceCulture);
            }
        }
        
        internal static string strTipUserStatus {
            get {
                return ResourceManager.GetString("strTipUserStatus", resourceCulture);
            }
        }
        
        internal static string strTipWeb {
            get {
                return ResourceManager.GetString("strTipWeb", resourceCulture);
            }
        }
        
        internal static string strTitleName {
            get {
                return ResourceManager.GetString("strTitleName", resourceCulture);
            }
        }
        
        internal static string strToolTipNightSwitchDiversion {
            get {
                return ResourceManager.GetString("strToolTipNightSwitchDiversion", resourceCulture);
            }
        }
        
        internal static string strTooTipNightSwitchMode {
            get {
                return ResourceManager.GetString("strTooTipNightSwitchMode", resourceCulture);
            }
        }
        
        internal static string strTrayMenuItemExit {
            get {
                return ResourceManager.GetString("strTrayMenuItemExit", resourceCulture);
            }
        }
        
        internal static string strTrayMenuItemShow {
            get {
                return ResourceManager.GetString("strTrayMenuItemShow", resourceCulture);
            }
        }
        
        internal static string switchboard_CallDispatchEvent_CallDispatchEventType_BlindTransfer {
            get {
                return ResourceManager.GetString("switchboard_CallDispatchEvent_CallDispatchEventType_BlindTransfer", resourceCulture);
            }
        }
        
        internal static string switchboard_CallDispatchEvent_CallDispatchEventType_DestinationBusy {
            get {
                return ResourceManager.GetString("switchboard_CallDispatchEvent_CallDispatchEventType_DestinationBusy", resourceCulture);
            }
        }
        
        internal static string switchboard_CallDispatchEvent_CallDispatchEventType_Fallback {
            get {
                return ResourceManager.GetString("switchboard_CallDispatchEvent_CallDispatchEventType_Fallback", resourceCulture);
            }
        }
        
        internal static string switchboard_CallDispatchEvent_CallDispatchEventType_OperatorDisconnect {
            get {
                return ResourceManager.GetString("switchboard_CallDispatchEvent_CallDispatchEventType_OperatorDisconnect", resourceCulture);
            }
        }
        
        internal static string switchboard_CallDispatchEvent_CallDispatchEventType_Park {
            get {
                return ResourceManager.GetString("switchboard_CallDispatchEvent_CallDispatchEventType_Park", resourceCulture);
            }
        }
        
        internal static string switchboard_CallDispatchEvent_CallDispatchEventType_Refetch {
            get {
                return ResourceManager.GetString("switchboard_CallDispatchEvent_CallDispatchEventType_Refetch", resourceCulture);
            }
        }
        
        internal static string switchboard_CallDispatchEvent_CallDispatchEventType_Transfer {
            get {
                return ResourceManager.GetString("switchboard_CallDispatchEvent_CallDispatchEventType_Transfer", resourceCulture);
            }
        }
        
        internal static string switchboard_CallDispatchEvent_CallDispatchEventType_UnPark {
            get {
                return ResourceManager.GetString("switchboard_CallDispatchEvent_CallDispatchEventType_UnPark", resourceCulture);
            }
        }
        
        internal static string switchboard_IBLFOptionMenu_OnAcceptSwitchToSearchScreen {
            get {
                return ResourceManager.GetString("switchboard_IBLFOptionMenu_OnAcceptSwitchToSearchScreen", resourceCulture);
            }
        }
        
        internal static string switchboard_ILDAPSearchIndex_AttributeList {
            get {
                return ResourceManager.GetString("switchboard_ILDAPSearchIndex_AttributeList", resourceCulture);
            }
        }
        
        internal static string switchboard_ILDAPSearchIndex_FullText {
            get {
                return ResourceManager.GetString("switchboard_ILDAPSearchIndex_FullText", resourceCulture);
            }
        }
        
        internal static string switchboard_IPBXSearchIndex_FullText {
            get {
                return ResourceManager.GetString("switchboard_IPBXSearchIndex_FullText", resourceCulture);
            }
        }
        
        internal static string switchboard_IPBXSearchIndex_LongName {
            get {
                return ResourceManager.GetString("switchboard_IPBXSearchIndex_LongName", resourceCulture);
            }
        }
        
        internal static string switchboard_IPBXSearchIndex_Name {
            get {
                return ResourceManager.GetString("switchboard_IPBXSearchIndex_Name", resourceCulture);
            }
        }
        
        internal static string switchboard_SessionOMeterControl_State_Connected {
            get {
                return ResourceManager.GetString("switchboard_SessionOMeterControl_State_Connected", resourceCulture);
            }
        }
        
        internal static string switchboard_SessionOMeterControl_State_ConnectedStandby {
            get {
                return ResourceManager.GetString("switchboard_SessionOMeterControl_State_ConnectedStandby", resourceCulture);
            }
        }
        
        internal static string switchboard_SessionOMeterControl_State_Connecting {
            get {
                return ResourceManager.GetString("switchboard_SessionOMeterControl_State_Connecting", resourceCulture);
            }
        }
        
        internal static string switchboard_SessionOMeterControl_State_Disconnected {
            get {
                return ResourceManager.GetString("switchboard_SessionOMeterControl_State_Disconnected", resourceCulture);
            }
        }
        
        internal static string switchboard_SessionOMeterControl_State_Unknown {
            get {
                return ResourceManager.GetString("switchboard_SessionOMeterControl_State_Unknown", resourceCulture);
            }
        }
    }
}
