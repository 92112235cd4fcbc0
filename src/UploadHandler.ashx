<%@ WebHandler Language="C#" Class="CuteWebUI.UploadHandler" %>
