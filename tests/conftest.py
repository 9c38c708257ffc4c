"""Helpers: a signed-in browser that posts a page's form back with its own fields, as a user's browser does."""
import html, os, re, sqlite3
from html.parser import HTMLParser
import pytest, requests

BASE = "http://127.0.0.1:8090/"
DB = os.path.join(os.path.dirname(__file__), "..", "var", "app.db")


class FormFields(HTMLParser):
    """The values a browser submits: inputs, checked boxes, selected options, text areas."""
    def __init__(self, page):
        super().__init__()
        self.values, self.select, self.textarea = {}, None, None
        self.feed(page)

    def handle_starttag(self, tag, attrs):
        a = dict(attrs)
        if tag == "input" and a.get("name") and a.get("type") not in ("submit", "image"):
            if a.get("type") != "checkbox" or "checked" in a:
                self.values[a["name"]] = a.get("value", "on" if a.get("type") == "checkbox" else "")
        elif tag == "select":
            self.select = a.get("name")
        elif tag == "option" and self.select and ("selected" in a or self.select not in self.values):
            self.values[self.select] = a.get("value", "")
        elif tag == "textarea":
            self.textarea = a.get("name")
            self.values[self.textarea] = ""

    def handle_endtag(self, tag):
        if tag == "select":
            self.select = None
        elif tag == "textarea":
            self.textarea = None

    def handle_data(self, data):
        if self.textarea:  # a browser drops the line break that opens a text area
            self.values[self.textarea] += data if self.values[self.textarea] else re.sub(r"^\r?\n", "", data)


class Browser:
    def __init__(self, user):
        self.http = requests.Session()
        self.get("Login.aspx")
        self.post({"txtUserId": user}, button="btnSignIn")

    def get(self, url):
        self.response = self.http.get(BASE + url, allow_redirects=False)
        self.url, self.page = BASE + url, self.response.text
        return self.page

    def post(self, changes=None, button=None, target="", image=None):
        """Posts the form back: changes set fields (True ticks a box, None unticks or removes); button names a submit button."""
        data = FormFields(self.page).values
        data["__EVENTTARGET"] = self.name(target) if target else ""
        for key, value in (changes or {}).items():
            name = self.name(key)
            if value is None:
                data.pop(name, None)
            elif value is True:
                found = re.search(r'<input[^>]*name="%s"[^>]*>' % re.escape(name), self.page).group(0)
                data[name] = (re.search(r'value="([^"]*)"', found) or [None, "on"])[1]
            else:
                data[name] = value
        if button:
            data[self.name(button)] = re.search(r'name="%s" value="([^"]*)"' % re.escape(self.name(button)), self.page).group(1)
        if image:
            data[self.name(image) + ".x"], data[self.name(image) + ".y"] = "1", "1"
        self.response = self.http.post(self.url, data=data, allow_redirects=False)
        self.page = self.response.text
        return self.page

    def name(self, id_suffix):
        """The form name of the control whose id ends with id_suffix."""
        found = re.search(r'name="([^"]*\$%s|%s)"' % (re.escape(id_suffix), re.escape(id_suffix)), self.page)
        return found.group(1) if found else id_suffix

    def value(self, id_suffix):
        return FormFields(self.page).values.get(self.name(id_suffix))

    def text(self):
        return html.unescape(re.sub(r"<[^>]+>", " ", self.page))


def query(sql, *args):
    with sqlite3.connect(DB) as db:
        return db.execute(sql, args).fetchall()


@pytest.fixture
def admin():
    return Browser("admin")


@pytest.fixture
def clerk():
    return Browser("clerk")


def message(browser):
    """The text of the page's message label."""
    found = re.search(r'lblMessage">(.*?)</span>', browser.page, re.S)
    return re.sub(r"\s+", " ", html.unescape(re.sub(r"<[^>]+>", " ", found.group(1)))).strip() if found else ""


def ticked(browser):
    """The ids of the ticked access checkboxes."""
    return sorted(name.split("$")[-1] for name in FormFields(browser.page).values if "$chk_" in name)
