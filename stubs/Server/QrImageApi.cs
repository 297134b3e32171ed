// Stand-in of the QR image API (part 050, reached through UNITY_URL_MAP): a PNG of the QR code of `data`, drawn with QRCoder.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using QRCoder;

namespace StubServer
{
    static class QrImageApi
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/v1/create-qr-code", async ctx =>
            {
                var q = ctx.Request.Query;
                string data = q["data"].ToString();
                int size = int.TryParse(q["size"].ToString().Split('x')[0], out int s) ? Math.Clamp(s, 10, 1000) : 200;
                var ecc = Enum.TryParse(q["ecc"].ToString(), true, out QRCodeGenerator.ECCLevel e) ? e : QRCodeGenerator.ECCLevel.L;
                bool quietZone = !int.TryParse(q["margin"].ToString(), out int margin) || margin > 0;
                if (data.Length == 0) { ctx.Response.StatusCode = 400; await ctx.Response.WriteAsync("data is missing"); return; }

                using QRCodeData code = QRCodeGenerator.GenerateQrCode(data, ecc);
                int modules = code.ModuleMatrix.Count - (quietZone ? 0 : 8);
                // The PNG side is a whole number of pixels per module times the module count, so
                // size 200 over 29 modules gives 6 px each and 174 px, not the exact size the real
                // API returns.
                byte[] png = new PngByteQRCode(code).GetGraphic(Math.Max(1, size / modules), quietZone);
                ctx.Response.ContentType = "image/png";
                await ctx.Response.Body.WriteAsync(png);
            });
        }
    }
}
