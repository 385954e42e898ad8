/*
 * Admin-only report downloads over the CS1 database. Page_Load sends any session that is not the
 * admin user back to Inicio.aspx with two session flags, which the master page turns into a
 * message there. Each button handler passes a table name and a sheet title to
 * EjecutarReporteExcel. That method reads every row through GetDataTableFromQuery on one open
 * connection, builds a one-sheet ClosedXML workbook, centres and sizes it, and streams it as an
 * .xlsx attachment. EjecutarReportePetListCsv writes the Pets_List rows as a quoted CSV attachment
 * instead. After an Excel failure, the EjecucionReportes flag set to false carries the error to
 * the master page.
 */
using Dominio;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Collections.Generic;
using System.IO;
using System.Web.UI.WebControls;
using ClosedXML.Excel;

namespace Site
{
    public class Reportes : Page
    {
        /// <summary>
        /// Report buttons. Each one has a handler below, named after it with _Click, that exports
        /// one table.
        /// </summary>
        protected Button BtnPets_List;
        protected Button BtnPets_Images;
        protected Button BtnUsers;
        protected Button BtnPet_Sections;
        protected Button BtnPet_Sexes;
        protected Button BtnPet_Sizes;
        protected Button BtnPet_Types;
        protected Button BtnPet_Ages;
        protected Button BtnPet_Behaviors;
        protected Button BtnPets_Behaviors;
        protected Button BtnPet_Vaccines;
        protected Button BtnPets_Vaccines;
        protected Button BtnLocalities_List;
        protected Button BtnEntities;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Login and Usuario are tested first, so the Usuario cast is reached only for a signed-in
            // session. Only the user whose ID equals this literal may stay, and the master page uses
            // the same literal to show the report link.
            if (Session["Login"] == null || Session["Usuario"] == null || ((Usuario)Session["Usuario"]).ID != "100000000000000000001")
            {
                // These flags outlive the redirect. The master page on Inicio.aspx reads
                // EjecucionReportes and MensajeRechazo from the session on its next load and
                // removes them.
                Session["EjecucionReportes"] = false;
                Session["MensajeRechazo"] = true;
                // Redirect without a second argument ends the response, so the lines after this
                // block run only for the admitted user.
                Response.Redirect("Inicio.aspx");
            }

            // The content page loads before its master page. Removing the flag here keeps a value
            // left from an earlier request from being shown as a report error on this page.
            if (Session["EjecucionReportes"] != null)
            {
                Session.Remove("EjecucionReportes");
            }
        }

        /// <summary>
        /// Appends one line to log.txt at the site root, stamped with day-month-year and 24-hour
        /// time. File.AppendAllText creates the file if it is not there.
        /// </summary>
        private void LogToFile(string mensaje)
        {
            string ruta = HttpContext.Current.Server.MapPath("~/log.txt");
            string contenido = $"{DateTime.Now:dd-MM-yyyy HH:mm:ss} - {mensaje}";
            System.IO.File.AppendAllText(ruta, contenido + Environment.NewLine);
        }

        /// <summary>
        /// Builds the whole CSV in memory and sends it as ReporteMascotas.csv. It starts with a
        /// header line of bare column names, then writes one line per row with every value in
        /// double quotes.
        /// </summary>
        protected bool EjecutarReportePetListCsv()
        {
            try
            {
                string cs = ConfigurationManager.ConnectionStrings["CS1"].ConnectionString;
                string consultaSql = "select * from Pets_List";

                using (SqlConnection conn = new SqlConnection(cs))
                using (SqlCommand cmd = new SqlCommand(consultaSql, conn))
                {
                    conn.Open();
                    SqlDataReader reader = cmd.ExecuteReader();
                    StringBuilder csv = new StringBuilder();

                    // Cabeceras
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        csv.Append(reader.GetName(i));
                        if (i < reader.FieldCount - 1)
                        {
                            csv.Append(",");
                        }
                    }
                    csv.AppendLine();

                    // Datos
                    while (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Quotes inside a value are doubled before wrapping, so He said "hi"
                            // becomes "He said ""hi""". A database NULL comes back as DBNull,
                            // whose text is empty, so it gives an empty quoted field.
                            string valor = reader[i].ToString().Replace("\"", "\"\"");
                            csv.Append("\"" + valor + "\"");
                            if (i < reader.FieldCount - 1)
                            {
                                csv.Append(",");
                            }
                        }
                        csv.AppendLine();
                    }

                    // Respuesta como descarga CSV
                    Response.Clear();
                    Response.Buffer = true;
                    Response.AddHeader("content-disposition", "attachment;filename=ReporteMascotas.csv");
                    Response.Charset = "";
                    Response.ContentType = "text/csv";

                    // UTF8Encoding(true) writes a byte-order mark ahead of the text, so readers
                    // that look for one detect UTF-8 and keep accented characters.
                    using (var writer = new StreamWriter(Response.OutputStream, new System.Text.UTF8Encoding(true)))
                    {
                        writer.Write(csv.ToString());
                        writer.Flush();
                    }

                    Response.End(); // Finaliza el flujo después de enviar el archivo
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Exports every row of tablaExportar into one sheet named nombreHoja and sends it as a
        /// download. The sheet name must meet Excel's rules, at most 31 characters. Any exception
        /// sends the admin to Inicio.aspx with the error and makes the method return false.
        /// </summary>
        protected bool EjecutarReporteExcel(string tablaExportar, string nombreHoja)
        {
            try 
            {
                string cs = ConfigurationManager.ConnectionStrings["CS1"].ConnectionString;

                using (SqlConnection conn = new SqlConnection(cs))
                {
                    // The connection stays open while the table is read, and GetDataTableFromQuery
                    // uses it as given.
                    conn.Open();

                    using (var workbook = new XLWorkbook())
                    {
                        // Crear DataTable y agregar como hoja
                        DataTable table = GetDataTableFromQuery($"select * from {tablaExportar}", conn);
                        // Worksheets.Add with a DataTable puts the column names in row 1 as a
                        // header and the rows below it. The sheet therefore has one more used row
                        // than the table has rows.
                        workbook.Worksheets.Add(table, nombreHoja);

                        // Ajustar columnas a contenido y aplicar formato
                        foreach (var worksheet in workbook.Worksheets)
                        {
                            // RangeUsed covers the header and data cells, and it is null when the
                            // sheet has no used cells.
                            var dataRange = worksheet.RangeUsed();

                            if (dataRange != null)
                            {
                                // Filas con alineación horizontal y vertical al centro
                                dataRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                                dataRange.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                            }

                            // Columns are fitted only when the used range is below 1000 rows,
                            // header included. 999 data rows give 1000 and keep the default
                            // widths, while 998 give 999 and are fitted.
                            if(dataRange.RowCount() < 1000)
                                worksheet.Columns().AdjustToContents(); // Autoajustar ancho
                        }

                        // Descargar archivo
                        using (var memoryStream = new MemoryStream())
                        {
                            // SaveAs writes the finished .xlsx into memory, and ToArray copies it
                            // out for BinaryWrite below.
                            workbook.SaveAs(memoryStream);
                            byte[] data = memoryStream.ToArray();
                            // The timestamp uses dashes and an underscore rather than colons and
                            // slashes, which Windows file names cannot contain. With nombreHoja
                            // "Tamaños", the filename* form below carries the ñ as %C3%B1.
                            string fileName = $"Reporte_{nombreHoja}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.xlsx";

                            Response.Clear();
                            Response.Buffer = true;
                            // Quoted for the spaces of some sheet names; filename* carries the accents.
                            Response.AddHeader("content-disposition", $"attachment;filename=\"{fileName}\";filename*=UTF-8''{Uri.EscapeDataString(fileName)}");
                            Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                            Response.BinaryWrite(data);
                            // Flush sends the buffered file and SuppressContent keeps the page's
                            // markup out of it. CompleteRequest then skips the remaining pipeline
                            // events without aborting the thread.
                            Response.Flush();
                            Response.SuppressContent = true;
                            HttpContext.Current.ApplicationInstance.CompleteRequest();
                        }
                    }

                }
                return true;
            }
            catch
            {
                // The master page shows the failure on Inicio.aspx.
                Session["EjecucionReportes"] = false;
                // Passing false keeps Redirect from ending the response, so the method goes on to
                // return false.
                Response.Redirect("Inicio.aspx", false);
                return false;
            }
        }

        /// <summary>
        /// Runs the query on the caller's already open connection. SqlDataAdapter.Fill leaves open
        /// a connection it did not open itself, so the caller's using block is what closes it. The
        /// DataTable gets one column per result column, named as in the query.
        /// </summary>
        private DataTable GetDataTableFromQuery(string query, SqlConnection conn)
        {
            using (SqlCommand cmd = new SqlCommand(query, conn))
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                DataTable dt = new DataTable();
                da.Fill(dt);
                return dt;
            }
        }

        /////////////////////////   EVENT HANDLERS   /////////////////////////
        protected void BtnEntities_Click(object sender, EventArgs e)
        {
            // The handlers ignore the returned bool. A failure reaches the user only through the
            // EjecucionReportes session flag.
            EjecutarReporteExcel("Entities", "Entidades");
        }

        protected void BtnLocalities_List_Click(object sender, EventArgs e)
        {
            EjecutarReporteExcel("Localities_List", "Ubicaciones");
        }

        protected void BtnPet_Behaviors_Click(object sender, EventArgs e)
        {
            // The two behaviour tables, like the two vaccine tables, get sheet titles that differ
            // only by a trailing number. The title also goes into the downloaded file's name.
            EjecutarReporteExcel("Pet_Behaviors", "Comportamientos 1");
        }

        protected void BtnPets_Behaviors_Click(object sender, EventArgs e)
        {
            EjecutarReporteExcel("Pets_Behaviors_List", "Comportamientos 2");
        }

        protected void BtnPet_Ages_Click(object sender, EventArgs e)
        {
            EjecutarReporteExcel("Pet_Ages", "Edades");
        }

        protected void BtnPet_Types_Click(object sender, EventArgs e)
        {
            EjecutarReporteExcel("Pet_Types", "Especies");
        }

        protected void BtnPet_Sizes_Click(object sender, EventArgs e)
        {
            EjecutarReporteExcel("Pet_Sizes", "Tamaños");
        }

        protected void BtnPet_Sexes_Click(object sender, EventArgs e)
        {
            EjecutarReporteExcel("Pet_Sexes", "Sexos");
        }

        protected void BtnPet_Sections_Click(object sender, EventArgs e)
        {
            EjecutarReporteExcel("Pet_Sections", "Secciones");
        }

        protected void BtnUsers_Click(object sender, EventArgs e)
        {
            EjecutarReporteExcel("Users", "Usuarios");
        }

        protected void BtnPets_Images_Click(object sender, EventArgs e)
        {
            // Underscores and accents in the title pass into the file name, which starts
            // Reporte_Imágenes_Mascotas_ followed by the timestamp.
            EjecutarReporteExcel("Pets_Images", "Imágenes_Mascotas");
        }

        protected void BtnPets_List_Click(object sender, EventArgs e)
        {
            EjecutarReporteExcel("Pets_List", "Mascotas");
        }

        protected void BtnPet_Vaccines_Click(object sender, EventArgs e)
        {
            EjecutarReporteExcel("Pet_Vaccines", "Vacunas 1");
        }

        protected void BtnPets_Vaccines_Click(object sender, EventArgs e)
        {
            EjecutarReporteExcel("Pets_Vaccines", "Vacunas 2");
        }


    }
}
