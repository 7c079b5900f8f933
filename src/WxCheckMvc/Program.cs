// Hosts MVC controllers with views, sending unhandled exceptions to /Home/Error.
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllersWithViews();

var app = builder.Build();
app.UseExceptionHandler("/Home/Error");
app.MapDefaultControllerRoute();
app.Run();
