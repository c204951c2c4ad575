/*
 * Entity Framework Core context over audit records and their detail records; the caller supplies
 * its connection options through the constructor.
 */
using Cognex.CNSM.Service.Models.Audit.Schema;
using Microsoft.EntityFrameworkCore;

namespace Cognex.CNSM.Service.Repos
{
    public class AuditContext : DbContext
    {

        public AuditContext(DbContextOptions<AuditContext> options): base(options){ }

        public DbSet<AuditRecord> AuditRecords { get; set; }

        public DbSet<AuditDetailRecord> AuditDetailRecords { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // One-to-many link: each detail record points back to the one audit record that owns
            // it.
            modelBuilder.Entity<AuditRecord>().HasMany(a => a.AuditDetailRecords).WithOne(b => b.AuditRecord);
        }
    }
}
