/*
 * Holds help topic keys as constants whose string values repeat their own identifiers; renaming an
 * identifier leaves its key unchanged, and editing a string changes the key without touching the
 * identifier.
 */
namespace Jalvador.SharedLibrary
{
    public static class ProjectEncryptorHelpTopics
    {
        public const string Project_Encryption_Encrypt_Project = "Project_Encryption_Encrypt_Project";
        public const string Project_Encryption_Generation_a_Project_Key = "Project_Encryption_Generation_a_Project_Key";
        public const string Project_Encryption_Validation_Keys = "Project_Encryption_Validation_Keys";
        public const string Project_Encryption_Storing_a_User_Secutirty_Code = "Project_Encryption_Storing_a_User_Secutirty_Code";
        public const string Project_Encryption = "Project_Encryption";
    }
}
