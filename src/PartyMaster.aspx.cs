/*
 * Maintains the PartyMaster table from one web page. A form with name, type and narration either
 * inserts a new party or updates an existing one, and a grid lists every party with edit and
 * delete commands for each row. The row being edited is held in view state through EditId. An
 * EditRow command sets it, and it is reset to 0 after a successful save or a form clear. Each
 * handler opens its own SQL connection, and changes made by save or delete are followed by
 * LoadParty so the grid shows current rows.
 */
using System;

using System.Data;

using System.Data.SqlClient;

using System.Configuration;

using System.Web.UI;

using System.Web.UI.WebControls;

namespace RiceMillManagement
{
    public class PartyMaster : System.Web.UI.Page
    {
        protected TextBox txtPartyName;
        protected TextBox txtNarration;
        protected DropDownList ddlType;
        protected Button btnSave;
        protected GridView gvParty;

        /// <summary>
        /// Read when the page object is built, so the DBCS connection string must exist in
        /// configuration on every request to this page.
        /// </summary>
        string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        /// <summary>
        /// 0 means no row is being edited, so save inserts; any other value is the PartyId that
        /// save updates. It is kept in ViewState so it survives the postback between choosing Edit
        /// and pressing Save.
        /// </summary>
        private int EditId
        {
            get
            {
                if (ViewState["EditId"] != null)
                    return Convert.ToInt32(ViewState["EditId"]);

                return 0;
            }

            set
            {
                ViewState["EditId"] = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Users with no UserName in session are sent to the login page before any data is
            // loaded.
            if (Session["UserName"] == null)
            {
                Response.Redirect("Login.aspx");
                return;
            }

            // The grid is bound only on first load; on postbacks the handlers call LoadParty
            // themselves after changing data.
            if (!IsPostBack)
            {
                LoadParty();
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            // A blank or whitespace-only name stops the save before any database work.
            if (string.IsNullOrWhiteSpace(txtPartyName.Text))
            {
                ScriptManager.RegisterStartupScript(
                    this, this.GetType(),
                    "msg",
                    "alert('Enter Party Name');",
                    true
                );

                return;
            }

            using (SqlConnection con = new SqlConnection(cs))
            {
                con.Open();

                // DUPLICATE CHECK
                string dupQry = @"
                SELECT COUNT(*)
                FROM PartyMaster
                WHERE PartyName=@PartyName
                AND PartyId<>@PartyId";

                // Counts rows with the same trimmed name, excluding the row being edited. When
                // inserting, EditId is 0, so the name is checked against every row whose PartyId
                // is not 0. Editing row 5 without changing its name gives a count of 0, and the
                // update goes ahead.
                SqlCommand dupCmd = new SqlCommand(dupQry, con);

                dupCmd.Parameters.AddWithValue("@PartyName", txtPartyName.Text.Trim());
                dupCmd.Parameters.AddWithValue("@PartyId", EditId);

                int cnt = Convert.ToInt32(
                    dupCmd.ExecuteScalar()
                );

                if (cnt > 0)
                {
                    ScriptManager.RegisterStartupScript(
                        this, this.GetType(),
                        "msg",
                        "alert('Party Already Exists');",
                        true
                    );

                    return;
                }

                string qry;

                // The same EditId picks both the SQL text here and whether @Id is added below,
                // which keeps the parameters matched to the query.
                if (EditId == 0)
                {
                    qry = @"
                    INSERT INTO PartyMaster
                    (
                        PartyName,
                        PartyType,
                        Narration
                    )
                    VALUES
                    (
                        @PartyName,
                        @PartyType,
                        @Narration
                    )";
                }
                else
                {
                    qry = @"
                    UPDATE PartyMaster
                    SET
                        PartyName=@PartyName,
                        PartyType=@PartyType,
                        Narration=@Narration
                    WHERE PartyId=@Id";
                }

                SqlCommand cmd =
                    new SqlCommand(qry, con);

                cmd.Parameters.AddWithValue(
                    "@PartyName",
                    txtPartyName.Text.Trim()
                );

                cmd.Parameters.AddWithValue(
                    "@PartyType",
                    ddlType.SelectedValue
                );

                cmd.Parameters.AddWithValue(
                    "@Narration",
                    txtNarration.Text.Trim()
                );

                if (EditId != 0)
                {
                    cmd.Parameters.AddWithValue(
                        "@Id",
                        EditId
                    );
                }

                int r =
                    cmd.ExecuteNonQuery();

                // The form and grid are refreshed only when a row changed. An update whose PartyId
                // no longer exists affects 0 rows and leaves the form and EditId as they were.
                if (r > 0)
                {
                    ScriptManager.RegisterStartupScript(
                        this, this.GetType(),
                        "msg",
                        "alert('Saved Successfully');",
                        true
                    );

                    ClearForm();
                    LoadParty();

                    EditId = 0;
                }
            }
        }

        protected void gvParty_RowCommand(
            object sender,
            GridViewCommandEventArgs e)
        {
            if (e.CommandName == "DeleteRow")
            {
                // CommandArgument is converted to the PartyId of the row to delete.
                int id =
                    Convert.ToInt32(
                    e.CommandArgument);

                using (
                    SqlConnection con =
                    new SqlConnection(cs))
                {
                    string qry =
                    "DELETE FROM PartyMaster WHERE PartyId=@Id";

                    SqlCommand cmd =
                        new SqlCommand(qry, con);

                    cmd.Parameters.AddWithValue(
                        "@Id",
                        id
                    );

                    con.Open();

                    cmd.ExecuteNonQuery();
                }

                LoadParty();
            }

            if (e.CommandName == "EditRow")
            {
                // EditId is set before the lookup, so even if no row is found, the next save runs
                // as an update of this id.
                EditId =
                    Convert.ToInt32(
                    e.CommandArgument);

                using (
                    SqlConnection con =
                    new SqlConnection(cs))
                {
                    string qry =
                    "SELECT * FROM PartyMaster WHERE PartyId=@Id";

                    SqlCommand cmd =
                        new SqlCommand(qry, con);

                    cmd.Parameters.AddWithValue(
                        "@Id",
                        EditId
                    );

                    con.Open();

                    SqlDataReader dr =
                        cmd.ExecuteReader();

                    if (dr.Read())
                    {
                        txtPartyName.Text =
                            dr["PartyName"].ToString();

                        // Setting SelectedValue needs the stored PartyType to match one of the
                        // dropdown's item values.
                        ddlType.SelectedValue =
                            dr["PartyType"].ToString();

                        txtNarration.Text =
                            dr["Narration"].ToString();
                    }

                    dr.Close();
                }
            }
        }

        void LoadParty()
        {
            using (
                SqlConnection con =
                new SqlConnection(cs))
            {
                // DisplayName adds the narration in brackets only when it is non-empty. A name
                // North with narration Bulk gives "North [Bulk]", while a NULL or empty narration
                // gives just "North".
                string qry = @"
                SELECT
                    PartyId,
                    PartyName,
                    PartyType,
                    Narration,
                    PartyName +
                    CASE
                        WHEN ISNULL(Narration,'')=''
                        THEN ''
                        ELSE ' [' + Narration + ']'
                    END AS DisplayName
                FROM PartyMaster
                ORDER BY PartyName";

                SqlDataAdapter da =
                    new SqlDataAdapter(qry, con);

                DataTable dt =
                    new DataTable();

                // Fill opens and closes the connection itself, so no explicit Open is needed here.
                da.Fill(dt);

                gvParty.DataSource = dt;
                gvParty.DataBind();
            }
        }

        void ClearForm()
        {
            txtPartyName.Text = "";
            txtNarration.Text = "";

            // Returns the type to the first dropdown item, which needs the list to hold at least
            // one item.
            ddlType.SelectedIndex = 0;

            EditId = 0;
        }
    }
}
