using System.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using WxCheckMvc.Models;

namespace WxCheckMvc.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Shows the error page with the current request's ID; the page is never cached.
        /// </summary>
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }
    }
}
