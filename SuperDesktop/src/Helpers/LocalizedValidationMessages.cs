namespace SuperDesktop.Helpers
{
    /// <summary>
    /// Validation texts are read on every access, so they follow a language switch; a missing key
    /// yields null.
    /// </summary>
    public static class LocalizedValidationMessages
    {
        public static string ComplaintRequired => LanguageHelper.GetResourceValue("L_Ui_PleaseEnterTheComplaintDetails");
        public static string PhoneRequired => LanguageHelper.GetResourceValue("L_Ui_PleaseEnterYourPhoneNumber");
        public static string PhoneInvalid => LanguageHelper.GetResourceValue("L_Ui_PleaseEnterAValidPhoneNumber");
        public static string OrderRequired => LanguageHelper.GetResourceValue("L_Ui_PleaseEnterYourOrderNumber");
        public static string OrderInvalid => LanguageHelper.GetResourceValue("L_Ui_PleaseEnterAValidOrderNumberAt");
        public static string FeedbackRequired => LanguageHelper.GetResourceValue("L_Ui_PleaseEnterYourFeedback");
    }
}
