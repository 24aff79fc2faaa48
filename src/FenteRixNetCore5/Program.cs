/*
 * Builds the web host with controllers and in-memory sessions. Before serving, it hands the
 * configuration to GetSetting, runs the schema script and loads SystemSet into SystemCodeInfo.
 * That order matters: the connection string reads the configuration, and settings can only be
 * loaded after the schema exists.
 */
using System;
using System.IO;
using DBUtility;
using FenteRix;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddHttpContextAccessor();
// Session state needs a distributed cache; the in-memory one keeps sessions only for the life of
// this process.
builder.Services.AddDistributedMemoryCache();
builder.Services.AddSession();

var app = builder.Build();
//建库并载入系统设置
GetSetting.Configuration = app.Configuration;
// The script runs on every start, so it has to succeed against an existing database; ExecuteSQL
// throws on any SQL error and stops startup.
SQLCommon.ExecuteSQL(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "App_Data", "FenteRix.sql")));
// Settings are loaded once here; later SystemSet writes are not visible through getMainValue until
// SysinfoDs is reloaded.
SystemCodeInfo.SysinfoDs = SqlDataProvider.GetAllSystemValue();

// Registered before the controllers are mapped, so every action, including
// PageController.OnActionExecuting, can use HttpContext.Session.
app.UseSession();
app.MapControllers();
// Maps conventional routes of the form /{controller}/{action}, alongside attribute routes.
app.MapControllerRoute("default", "{controller}/{action}");
app.Run();
