/*
 * Holds user details and one static current-user instance. Building a User from another User
 * replaces that static instance with a copy of the given user's four fields, or with an empty User
 * when given null; the constructed object itself stays empty. Validity requires all four fields of
 * the instance to be non-empty. LoginUser carries sign-in credentials.
 */
namespace JalbeLia.Data.Model
{
    public class User
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PublicId { get; set; }
        private static User _mUserInstance;

        public User()
        {
        }
        public User(User user)
        {
            _mUserInstance = new User();
            if (user != null)
            {
                _mUserInstance.FirstName = user.FirstName;
                _mUserInstance.LastName = user.LastName;
                _mUserInstance.Email = user.Email;
                _mUserInstance.PublicId = user.PublicId;
            }
        }

        public static bool IsUserInstanceValid()
        {
            return (_mUserInstance != null && !string.IsNullOrEmpty(_mUserInstance.FirstName) && !string.IsNullOrEmpty(_mUserInstance.LastName) && !string.IsNullOrEmpty(_mUserInstance.Email) && !string.IsNullOrEmpty(_mUserInstance.PublicId));
        }

        public static User GetUserInstance()
        {
            // The fallback empty User is returned but not stored, so IsUserInstanceValid stays
            // false until the copy constructor runs.
            return _mUserInstance ?? new User();
        }
    }

    public class LoginUser
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
