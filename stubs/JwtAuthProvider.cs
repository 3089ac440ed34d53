// Stand-in for the portal framework's JWT provider (GALREVAN.Framework.ApiUtils.Authentication.Providers): issues and
// validates HMAC-signed tokens with the key in the settings `Jwt:Key`.
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace GALREVAN.Framework.ApiUtils.Authentication.Providers
{
    public class JwtAuthProvider
    {
        private readonly SymmetricSecurityKey _key;
        private readonly JsonWebTokenHandler _handler = new();

        public JwtAuthProvider(IConfiguration configuration)
        {
            _key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration["Jwt:Key"]));
        }

        public string CreateToken(IEnumerable<Claim> claims, TimeSpan lifetime)
        {
            return _handler.CreateToken(new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims),
                Expires = DateTime.UtcNow.Add(lifetime),
                SigningCredentials = new SigningCredentials(_key, SecurityAlgorithms.HmacSha256)
            });
        }

        public async Task<IEnumerable<Claim>> GetClaims(string token)
        {
            var result = await _handler.ValidateTokenAsync(token, new TokenValidationParameters
            {
                ValidateIssuer = false,
                ValidateAudience = false,
                IssuerSigningKey = _key
            });
            if (!result.IsValid)
                throw result.Exception;
            return result.ClaimsIdentity.Claims;
        }
    }
}
