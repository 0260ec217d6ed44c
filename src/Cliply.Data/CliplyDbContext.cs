using Cliply.Core.Models;
using Cliply.Data.Conversion;
using Microsoft.EntityFrameworkCore;

namespace Cliply.Data;

/// <summary>
/// Cliply 데이터베이스 컨텍스트. 매핑은 Configurations/의 구성 클래스에 있고,
/// 모든 날짜는 <see cref="UtcIsoDateTimeConverter"/>로 UTC ISO 문자열로 저장합니다.
/// </summary>
public sealed class CliplyDbContext(DbContextOptions<CliplyDbContext> options) : DbContext(options)
{
    public DbSet<Snippet> Snippets => Set<Snippet>();

    public DbSet<Tag> Tags => Set<Tag>();

    public DbSet<GlobalVariable> GlobalVariables => Set<GlobalVariable>();

    public DbSet<SnippetVariableValue> SnippetVariableValues => Set<SnippetVariableValue>();

    protected override void OnModelCreating(ModelBuilder modelBuilder) =>
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(CliplyDbContext).Assembly);

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        configurationBuilder.Properties<DateTime>().HaveConversion<UtcIsoDateTimeConverter>();
        configurationBuilder.Properties<DateTime?>().HaveConversion<UtcIsoDateTimeConverter>();
    }
}
