using Cliply.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Cliply.Data.Configurations;

/// <summary>
/// 변수별 마지막 사용값 테이블의 매핑 정의.
/// </summary>
public sealed class SnippetVariableValueConfiguration : IEntityTypeConfiguration<SnippetVariableValue>
{
    public void Configure(EntityTypeBuilder<SnippetVariableValue> builder)
    {
        builder.ToTable("SnippetVariableValues");

        // One last value per snippet and variable name.
        builder.HasKey(v => new { v.SnippetId, v.Name });

        // No NOCASE collation here, so names differing only in case are separate rows, unlike
        // GlobalVariables.
        builder.Property(v => v.Name).IsRequired().HasMaxLength(SnippetVariableValue.NameMaxLength);
        builder.Property(v => v.LastValue).IsRequired();

        // 스니펫 행이 물리 삭제되면 그 값도 함께 제거합니다.
        builder.HasOne<Snippet>().WithMany().HasForeignKey(v => v.SnippetId).OnDelete(DeleteBehavior.Cascade);
    }
}
