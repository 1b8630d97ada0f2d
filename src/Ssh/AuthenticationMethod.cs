using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Crestron.SimplSharp.Ssh
{
    /// <summary>
    /// Client authentication data.
    /// </summary>
    public abstract class AuthenticationMethod
    {
        /// <summary>
        /// Gets the name of the authentication method.
        /// </summary>
        public abstract string Name { get; }
        internal abstract AuthenticationResult Authenticate(Session session);

        /// <summary>
        /// Gets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        public string Username { get; private set; }

        /// <summary>
        /// Gets the authentication failure message.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// When session is disconnected by the server, it may specify a list of authentication methods that can continue. This property
        /// contains the list of allowed authentication methods.
        /// </summary>
        /// <value>
        /// The allowed authentications.
        /// </value>
        public IEnumerable<string> AllowedAuthentications { get; protected set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationMethod"/> class.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <exception cref="ArgumentException"><paramref name="username"/> is <c>null</c> or contains only whitespace characters.</exception>
        protected AuthenticationMethod(string username)
        {
            if (username.IsNullOrWhiteSpace())
                throw new ArgumentException("username");

            Username = username;
        }
    }
}
