/*
 * Builds HTML mail bodies as strings: a dark header block with the sender name, then a body block
 * with the message and a fixed notice not to share it. GenerateVerificationString lays out a
 * greeting and a large code, while GetMailText places free text in the same frame. Values are
 * written into the markup exactly as given.
 */
using System.Text;

namespace PelvoNia.Web.TELLETIX
{
    public class MailTextGenerator
    {
        public static string GenerateVerificationString(string senderName, string fullName, string code, string codeTitle)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(@"<div style=""display: block; position: relative; margin: 15px; box-sizing: border-box; background-color: black; color: white; padding: 15px;"">
");
            stringBuilder.AppendLine($@"  <h6 style=""font-family: Verdana; font-size: 22px; margin-left: 10px"">{senderName}</h6>
          ");
            stringBuilder.AppendLine(@"     </div> ");
            stringBuilder.AppendLine(@"     <div style=""min-width: 100px; display: block; margin-top: 10px; font-family: 'Swis721 LtCn BT'; font-size: 14px; opacity: 0.7; line-height: 30px; text-align: left; text-indent: 15px;"">
");
            stringBuilder.AppendLine($@"     <p>Dear {fullName},</p> ");
            // The title is followed by the word Code, so codeTitle "Password Reset" gives
            // "Password Reset Code:".
            stringBuilder.AppendLine($@"    <p>{codeTitle} Code:</p>");

            stringBuilder.AppendLine($@" <h6 style=""font-size: 30px; font-weight: bolder; opacity: 1; margin-bottom: 20px; margin-top: -10px;"">{code}</h6>
           ");
            // The ten-minute validity is fixed wording; nothing here sets or checks an expiry.
            stringBuilder.AppendLine(@"  <p>This code will remain valid for 10 minutes. Do not provide this code to anyone, including the staffs</p>
       ");
            stringBuilder.AppendLine(@"  </div> ");
            stringBuilder.AppendLine(@"  </div> ");

            return stringBuilder.ToString();
        }

        public static string GetMailText(string senderName, string text)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(@"<div style=""display: block; position: relative; margin: 15px; box-sizing: border-box; background-color: black; color: white; padding: 15px;"">
");
            stringBuilder.AppendLine($@"  <h6 style=""font-family: Verdana; font-size: 22px; margin-left: 10px"">{senderName}</h6>
          ");
            stringBuilder.AppendLine(@"     </div> ");
            stringBuilder.AppendLine(@"     <div style=""min-width: 100px; display: block; margin-top: 10px; font-family: 'Swis721 LtCn BT'; font-size: 14px; opacity: 0.7; line-height: 30px; text-align: left; text-indent: 15px;"">
");
            // The text goes in as-is, so it can carry its own HTML such as paragraphs or links.
            stringBuilder.AppendLine($@"   {text}");
            stringBuilder.AppendLine($@" <br/>
           ");
            stringBuilder.AppendLine(@"  <p> Do not provide this information to anyone, including the staffs</p>
       ");
            stringBuilder.AppendLine(@"  </div> ");
            stringBuilder.AppendLine(@"  </div> ");
            return stringBuilder.ToString();
        }
    }
}
