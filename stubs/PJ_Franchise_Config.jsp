<%-- Stand-in for the plug-in's PJ_Franchise_Config.jsp page, which only the host server serves. --%>
