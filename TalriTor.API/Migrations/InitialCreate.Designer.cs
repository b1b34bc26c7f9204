using TalriTor.API.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace TalriTor.API.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260831094330_InitialCreate")]
    public partial class InitialCreate : Migration
    {
    }
}
