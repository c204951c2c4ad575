using Cognex.CNSM.Service.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;

namespace Cognex.CNSM.Service.UtilityClasses
{
    /// <summary>
    /// On write only, stores the audit database password encrypted; reading is left to the default
    /// deserializer.
    /// </summary>
    public class AuditConfigJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {

            // Load JObject from the value
            JObject jo = (JObject)JToken.FromObject(value);
            JToken token = jo.SelectToken("Database.Password");

            string password = token?.Value<string>();

            var decrypted = AuditServiceDatabaseConfig.Unprotect(password);

            // If the password already unprotects to something different, it is taken as already
            // encrypted and written unchanged, so it is never encrypted twice. No password (or no
            // database) is written unchanged too.
            if (password is null || ((decrypted is not null) && !(decrypted.Equals(password))))
            {
                jo.WriteTo(writer);
                return;
            }

            byte[] dataToEncrypt = Encoding.Unicode.GetBytes(password);
            byte[] cipherText = AuditServiceDatabaseConfig.Protect(dataToEncrypt);
            // Falls back to the plain password when protection returns null.
            token.Replace(cipherText is not null? cipherText : password);
            
            jo.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanRead
        {
            get { return false; }
        }
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(AuditServiceConfig);
        }


    }
}
