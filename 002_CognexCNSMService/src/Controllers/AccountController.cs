/*
 * Issues bearer tokens. Login turns a user name and password into a Basic authorization value,
 * hands it to the auth service, and on success returns a signed JWT. The token carries the user's
 * name, the encrypted Basic value and one role claim per privilege. The protector created in the
 * constructor encrypts that value. Signing settings are read from the tokenOptions configuration
 * section on every login. TestToken lets a client check whether a token is still accepted.
 */
using Cognex.CNSM.Models.CNS;
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Repos;
using Cognex.CNSM.Service.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Controllers
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class AccountController : ControllerBase
    {
        private readonly IAuthService mAuthService;
        private readonly IConfiguration mConfiguration;
        private readonly IDataProtector mProtector;
        public AccountController(IAuthService authService, IConfiguration configuration, IDataProtectionProvider dataProtection)
        {
            mConfiguration = configuration;
            mAuthService = authService;
            // The purpose string "cns" scopes the protector; whatever unprotects the claim must
            // create its protector with the same purpose, or decryption fails.
            mProtector = dataProtection.CreateProtector("cns");
        }

        [HttpPost]
        public async Task<IActionResult> Login([FromBody]LoginRequest loginRequest)
        {
            // An invalid request gets 400 before the auth service is contacted.
            if (!loginRequest.isValid())
            {
                return BadRequest();
            }
            // Example: user "a" with password "b" gives "a:b", whose Base64 form is "YTpi", so the
            // credentials string is "Basic YTpi".
            var authBytes = Encoding.UTF8.GetBytes($"{loginRequest.User}:{loginRequest.Password}");
            var credentials = $"Basic {Convert.ToBase64String(authBytes)}";
            var response = await mAuthService.Authorize(loginRequest.User, credentials);
            // Result is a success/failure union; only the Success case carries the
            // AuthenticationResponse.
            if (response is Result<AuthenticationResponse, Tuple<int, string>>.Success authResponse)
            {
                var user = authResponse.Item;
                // A successful lookup that yields a blank user name still answers 401, and no
                // token is built.
                if (!string.IsNullOrWhiteSpace(user.UserName))
                {
                    var claims = new List<Claim>()
                {
                    new Claim("unique_name", user.UserName),
                    // The credentials go into the token encrypted: only this service reads them back
                    // (CnsHttpService), to pass them on to the control service.
                    new Claim("cns", mProtector.Protect(credentials))
                };
                    // Each privilege string becomes a role claim, which role-based authorization
                    // checks read from the token.
                    user.Privileges.ForEach(privilege =>
                    {
                        claims.Add(new Claim(ClaimTypes.Role, privilege));
                    });

                    var tokenOptions = mConfiguration.GetSection("tokenOptions");
                    // The signing key is the UTF-8 bytes of the configured string, and the same
                    // key must be used wherever these tokens are validated.
                    var authKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(tokenOptions["key"]));
                    var credential = new SigningCredentials(authKey, SecurityAlgorithms.HmacSha256);
                    var issuer = tokenOptions["issuer"];
                    var audience = tokenOptions["audience"];

                    var timestamp = DateTime.Now;
                    // Lifetime is LoginTimeout seconds from now: 3600 gives a one-hour token, and
                    // 0 gives a token that expires as it is issued.
                    var token = new JwtSecurityToken(issuer: issuer, audience: audience, claims: claims,
                     expires: timestamp.AddSeconds(user.LoginTimeout),
                     signingCredentials: credential);

                    var response_string = new JwtSecurityTokenHandler().WriteToken(token);
                    // The encoded token goes back under the "message" property.
                    return Ok(new
                    {
                        message = response_string
                    });
                }
                else
                {
                    return Unauthorized();
                }
            }
            else
            {
                // Any result that is not Success is treated as a Failure, whose status code and
                // text are passed to the client unchanged.
                var (statusCode, message) = ((Result<AuthenticationResponse, Tuple<int, string>>.Failure)response).Item;
                return StatusCode(statusCode, message);
            }

        }

        /// <summary>
        /// Has no body: it answers 200 only when the bearer token passes [Authorize], so clients
        /// can use it to test a stored token.
        /// </summary>
        [HttpGet]
        [Authorize]
        public async Task<IActionResult> TestToken()
        {
            return Ok();
        }
    }
}
