/*
 * Returns the caller's remote IP address as plain text for a GET to api/IPAddress, reading the
 * connection through the injected HTTP context accessor.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace FenteRix.Controllers.Main
{
    [Route("api/[controller]")]
    [ApiController]
    public class IPAddressController : ControllerBase
    {
        private readonly IHttpContextAccessor httpContextAccessor;

        public IPAddressController(IHttpContextAccessor httpContextAccessor)
        {
            this.httpContextAccessor = httpContextAccessor;
        }

        [HttpGet]
        public IActionResult Get()
        {
            //ipv6下获取ipv4地址格式
            return Content(httpContextAccessor.HttpContext.Connection.RemoteIpAddress.ToString().Replace("::ffff:",""));
        }
    }
}
