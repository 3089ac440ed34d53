/*
 * Shared password pattern and user-facing Vietnamese messages. The authentication actions put
 * these messages into the error query of their redirects.
 */
namespace GALREVAN.MvcModules.UserAuth
{
    public class ValidationConstants
    {
        #region Password
        /// <summary>
        /// Requires at least six characters, excluding line breaks, and at least one character that
        /// is a non-word character or an underscore. For example, 'pass_1' and 'abc!de' match,
        /// while 'abcdef' and 'a!b' do not.
        /// </summary>
        public const string PasswordPattern = "^(?=.*[\\W_]).{6,}$";
        #endregion
        #region Message
        public const string Message_UsernameEmpty = "Tên tài khoản không được để trống!";
        public const string Message_NameEmpty = "Họ tên không được để trống!";
        public const string Message_EmailEmpty = "Email không được để trống!";
        public const string Message_PhoneNumberEmpty = "Số điện thoại không được để trống!";
        public const string Message_GroupSelectedEmpty = "Kiểu bạn đọc không được để trống!";
        public const string Message_PasswordEmpty = "Mật khẩu không được để trống!";
        public const string Message_PasswordConfirmEmpty = "Mật khẩu xác nhận không được để trống!";
        /// <summary>
        /// This message describes the rule in PasswordPattern, so the message and the pattern must
        /// be changed together.
        /// </summary>
        public const string Message_PasswordInvaid = "Mật khẩu phải có ít nhất 6 ký tự, bao gồm ít nhất 1 ký tự đặc biệt";
        public const string Message_PasswordConfirmInvaid = "Mật khẩu phải có ít nhất 6 ký tự, bao gồm ít nhất 1 ký tự đặc biệt";
        public const string Message_PasswordMismatch = "Mật khẩu xác nhận không trùng khớp!";
        public const string Message_EmailInvalid = "Vui lòng nhập đúng định dạng email: abc@xyz.com";
        public const string Message_UsernameInvaid = "Tên tài khoản tối thiểu 5 ký tự!";
        #endregion
    }
}
