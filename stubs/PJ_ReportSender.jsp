<%-- Stand-in for the plug-in's PJ_ReportSender.jsp page, which only the host server serves. --%>
