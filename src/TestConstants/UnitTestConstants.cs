/*
 * Holds fixed strings for unit tests: the response status key and values, a token string, client
 * types, a language code, and user IDs and names.
 */
namespace TestConstants
{
    public static class UnitTestConstants
    {
        // testのリクエストで返ってくる固定文字のKey,Value
        public const string RESPONSE_STATUS_KEY                  = "status";
        public const string RESPONSE_STATUS_VALUE_SUCCESS        = "success";
        /// <summary>
        /// Success and fail are the only two status values defined for RESPONSE_STATUS_KEY.
        /// </summary>
        public const string RESPONSE_STATUS_VALUE_FAIL           = "fail";

        // PUSUでnullが返された場合の文字列
        public const string PUSU_TOKEN                         = "null";

        // 端末
        public const string CLIENT_TYPE_ANDROID                = "android";
        /// <summary>
        /// Both client type strings are lowercase.
        /// </summary>
        public const string CLIENT_TYPE_IOS                    = "ios";

        // 言語
        public const string LANGUAGE                           = "jp";
        
        // ユーザーID・名前
        public const string REGISTER_TEST_ID        = "registerTestID";
        public const string REGISTER_TEST_NAME      = "registerTestName";
        /// <summary>
        /// Friend test users come as ID and name pairs whose suffixes share the same index.
        /// </summary>
        public const string FRIEND_TEST_USER_ID_0   = "ft00000";
        public const string FRIEND_TEST_USER_NAME_0 = "friend00000";
        public const string FRIEND_TEST_USER_ID_1   = "ft00001";
        public const string FRIEND_TEST_USER_NAME_1 = "friend00001";
        /// <summary>
        /// This ID and name differ from those of the registered and friend test users.
        /// </summary>
        public const string UNREGISTERED_ID         = "unregisteredID";
        public const string UNREGISTERED_NAME       = "unregisteredName";
    }
}
