/*
 * Maps snippets to the Snippets table with required, length-limited columns and two indexes for
 * ordering and recent-use queries. It hides soft-deleted rows from normal queries and links
 * snippets to tags many-to-many through a SnippetTags join table, whose rows cascade away when
 * either side is physically deleted.
 */
using Cliply.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Cliply.Data.Configurations;

/// <summary>
/// 스니펫과 태그(다대다 조인 SnippetTags) 및 인덱스, 제약조건을 정의합니다.
/// </summary>
public sealed class SnippetConfiguration : IEntityTypeConfiguration<Snippet>
{
    public void Configure(EntityTypeBuilder<Snippet> builder)
    {
        builder.ToTable("Snippets");

        builder.HasKey(s => s.Id);

        builder.Property(s => s.Title).IsRequired().HasMaxLength(Snippet.TitleMaxLength);
        builder.Property(s => s.Body).IsRequired();
        builder.Property(s => s.Language).IsRequired().HasMaxLength(50);

        // 정렬(즐겨찾기→사용 빈도)을 커버하는 복합 인덱스입니다.
        builder.HasIndex(s => new { s.IsPinned, s.UseCount });
        builder.HasIndex(s => s.LastUsedAt);

        // Soft-deleted rows stay in the table, and a query sees them only if it calls
        // IgnoreQueryFilters.
        builder.HasQueryFilter(s => !s.IsDeleted);

        // The composite join key (SnippetId, TagId) lets a given tag link to a snippet at most
        // once.
        builder.HasMany(s => s.Tags)
            .WithMany(t => t.Snippets)
            .UsingEntity(
                "SnippetTags",
                right => right.HasOne(typeof(Tag)).WithMany().HasForeignKey("TagId").OnDelete(DeleteBehavior.Cascade),
                left => left.HasOne(typeof(Snippet)).WithMany().HasForeignKey("SnippetId").OnDelete(DeleteBehavior.Cascade),
                join => join.HasKey("SnippetId", "TagId"));
    }
}
