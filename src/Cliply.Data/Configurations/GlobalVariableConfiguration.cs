using Cliply.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Cliply.Data.Configurations;

/// <summary>
/// {{변수}} 자리표시자에 자동 적용하는 전역 변수의 테이블 매핑 정의.
/// </summary>
public sealed class GlobalVariableConfiguration : IEntityTypeConfiguration<GlobalVariable>
{
    public void Configure(EntityTypeBuilder<GlobalVariable> builder)
    {
        builder.ToTable("GlobalVariables");

        // Name is the key. With NOCASE below, uniqueness matches the OrdinalIgnoreCase lookup used
        // by import.
        builder.HasKey(v => v.Name);

        // 기본(BINARY) 대조이면 같은 이름을 대소문자만 달리한 두 행이 동시에 저장될 수 있다. NOCASE 대조로 이름을
        // 대소문자 무시 유일로 만들어, 중복 판정의 대소문자 기준을 치환 규칙과 일치시킨다.
        builder.Property(v => v.Name)
            .HasMaxLength(GlobalVariable.NameMaxLength)
            .UseCollation("NOCASE");

        builder.Property(v => v.Value).IsRequired();
    }
}
