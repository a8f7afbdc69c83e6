namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public sealed partial class ReInit : System.Data.Entity.Migrations.DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        private sealed partial class dp
        {
            internal i<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> aic(
                System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                System.Data.Entity.Migrations.Builders.ColumnBuilder builder = c;
                System.Data.Entity.Migrations.Model.ColumnModel first = builder.Int(nullable: false, identity: true);
                System.Data.Entity.Migrations.Model.ColumnModel second = c.String(maxLength: 100);
                System.Data.Entity.Migrations.Model.ColumnModel third = c.Boolean(nullable: false);
                System.Data.Entity.Migrations.Model.ColumnModel fourth = c.String(maxLength: 100);
                return new i<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel>(first, second, third, fourth, c.String(maxLength: 100));
            }

            internal j<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> aid(
                System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                System.Data.Entity.Migrations.Builders.ColumnBuilder builder = c;
                System.Data.Entity.Migrations.Model.ColumnModel first = builder.Int(nullable: false, identity: true);
                System.Data.Entity.Migrations.Model.ColumnModel second = c.String(maxLength: 128);
                System.Data.Entity.Migrations.Model.ColumnModel third = c.String();
                System.Data.Entity.Migrations.Model.ColumnModel fourth = c.String();
                return new j<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel>(first, second, third, fourth, c.Int());
            }

            internal k<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> aie(
                System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                System.Data.Entity.Migrations.Model.ColumnModel column1 = c.String(nullable: false, maxLength: 128);
                System.Data.Entity.Migrations.Model.ColumnModel column2 = c.Boolean(nullable: false);
                System.Data.Entity.Migrations.Model.ColumnModel column3 = c.String();
                System.Data.Entity.Migrations.Model.ColumnModel column4 = c.String(maxLength: 256);
                System.Data.Entity.Migrations.Model.ColumnModel column5 = c.Boolean(nullable: false);
                System.Data.Entity.Migrations.Model.ColumnModel column6 = c.String();
                System.Data.Entity.Migrations.Model.ColumnModel column7 = c.String();
                System.Data.Entity.Migrations.Model.ColumnModel column8 = c.String();
                System.Data.Entity.Migrations.Model.ColumnModel column9 = c.Boolean(nullable: false);
                System.Data.Entity.Migrations.Model.ColumnModel column10 = c.Boolean(nullable: false);
                System.Data.Entity.Migrations.Model.ColumnModel column11 = c.DateTime();
                System.Data.Entity.Migrations.Model.ColumnModel column12 = c.Boolean(nullable: false);
                return new k<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel>(column1, column2, column3, column4, column5, column6, column7, column8, column9, column10, column11, column12, c.Int(nullable: false), c.String(nullable: false, maxLength: 256));
            }

            internal l<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> aif(
                System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                return new l<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel>(c.Int(nullable: false, identity: true), c.String(nullable: false, maxLength: 128), c.String(), c.String());
            }

            internal m<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> aig(
                System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                return new m<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel>(c.String(nullable: false, maxLength: 128), c.String(nullable: false, maxLength: 128), c.String(nullable: false, maxLength: 128));
            }

            internal n<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> aih(
                System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                return new n<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel>(c.String(nullable: false, maxLength: 128), c.String(nullable: false, maxLength: 128));
            }

            internal o<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> aii(
                System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                System.Data.Entity.Migrations.Model.ColumnModel first = c.Int(nullable: false, identity: true);
                System.Data.Entity.Migrations.Model.ColumnModel second = c.String(maxLength: 100);
                System.Data.Entity.Migrations.Model.ColumnModel third = c.String(maxLength: 256);
                System.Data.Entity.Migrations.Model.ColumnModel fourth = c.Int();
                System.Data.Entity.Migrations.Model.ColumnModel fifth = c.DateTimeOffset(nullable: false, precision: 7);
                return new o<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel>(first, second, third, fourth, fifth, c.String(maxLength: 128));
            }

            internal q<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> aij(
                System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                return new q<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel>(c.Int(nullable: false, identity: true), c.Int(nullable: false), c.Int(nullable: false));
            }
        }
    }
}
